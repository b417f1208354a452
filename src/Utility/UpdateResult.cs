/*
 * Records a single field update on an IModel: SetValue finds the property's type by reflection and
 * routes the incoming text to a typed setter, which parses it, compares it with the value from
 * model.GetValue, and on a difference writes the property, sets Changed and fills Display. Parse
 * failures throw. Only SetDateTime can set Changed back to false, so a reused instance otherwise
 * keeps reporting true once any call changed a value. The copy constructor and ToModel both make
 * member-for-member copies.
 */
using System;
using System.Globalization;
using jalneLin.Filing.CommonLayer.Core.Extensions;

namespace jalneLin.Filing.CommonLayer.Core.Utility
{
    public class UpdateResult
    {
        public string FieldName { get; set; }
        public string Soid { get; set; }
        public string Value { get; set; }
        public string Data { get; set; }
        public string Display { get; set; }
        public DateTime CreatedOn;
        public string CreatedBy;
        public string CreatedID;
        public bool Changed { get; set; }

        public UpdateResult()
        {
        }

        /// <summary>
        /// Copies all nine members one to one.
        /// </summary>
        public UpdateResult(UpdateResult updateResult)
        {
            Changed = updateResult.Changed;
            CreatedBy = updateResult.CreatedBy;
            CreatedID = updateResult.CreatedID;
            CreatedOn = updateResult.CreatedOn;
            Data = updateResult.Data;
            Display = updateResult.Display;
            FieldName = updateResult.FieldName;
            Soid = updateResult.Soid;
            Value = updateResult.Value;
        }

        public void SetValue(string fieldName, string data, IModel model)
        {
            // FullName picks the setter: a bool property gives "System.Boolean", a DateTime? a
            // name starting "System.Nullable" and containing "DateTime"; with no public property
            // of that name GetProperty returns null and this line throws NullReferenceException.
            string type = model.GetType().GetProperty(fieldName).PropertyType.FullName;

            switch (type)
            {
                case "System.Boolean":
                    SetBoolValue(data, fieldName, model);
                    break;
                case "System.Int32":
                    SetIntValue(data, fieldName, model);
                    break;
                case "System.Single":
                    SetFloatValue(data, fieldName, model);
                    break;
                case "System.DateTime":
                    // The 12-hour display with AM/PM shows 14:05 as "02:05 PM".
                    SetDateTime(data, fieldName, model, "MM/dd/yyyy hh:mm tt");
                    break;
                case "System.String":
                    SetStringValue(data, fieldName, model);
                    break;
                // Types without a case, double included, throw "Field not found"; SetDoubleValue
                // and SetDate are reached only by direct calls.
                default:
                    if (type.StartsWith("System.Nullable") && type.Contains("DateTime"))
                    {
                        SetDateTimeNull(data, fieldName, model);
                        break;
                    }

                    throw new Exception("Field not found");
            }
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case with surrounding whitespace, but not
        /// "1"; the property is written only when the parsed value differs.
        /// </summary>
        public void SetBoolValue(string data, string fieldName, IModel model)
        {
            bool newValue = false;

            // --- Parse Data ---
            if (bool.TryParse(data, out newValue))
            {
                var modelValue = (bool)model.GetValue(fieldName);

                // --- If Data is different than model data
                if (newValue != modelValue)
                {
                    Changed = true;
                    Display = newValue.ToString();
                    model.GetType().GetProperty(fieldName).SetValue(model, newValue, null);
                }
            }
            // --- Throw if Data not in correct format
            else
                throw new Exception("The data is in the wrong format");
        }

        /// <summary>
        /// NumberStyles.Any with a null provider parses by the current culture, so under en-US
        /// "1,234" gives 1234 and "(5)" gives -5; "12.0" parses as 12 while "12.5" fails and
        /// throws.
        /// </summary>
        public void SetIntValue(string data, string fieldName, IModel model)
        {
            int newValue = 0;

            // --- Parse Data ---
            if (int.TryParse(data, NumberStyles.Any, null, out newValue))
            {
                var modelValue = (int)model.GetValue(fieldName);

                // --- If Data is different than model data
                if (newValue != modelValue)
                {
                    Changed = true;
                    Display = newValue.ToString();
                    model.GetType().GetProperty(fieldName).SetValue(model, newValue, null);
                }
            }
            // --- Throw if Data not in correct format
            else
                throw new Exception("The data is in the wrong format");
        }

        /// <summary>
        /// float.TryParse uses the current culture; equality is exact, and Display uses format, so
        /// 1234.5 shows as "1,234.50" under en-US.
        /// </summary>
        public void SetFloatValue(string data, string fieldName, IModel model, string format = "#,##0.00")
        {
            float newValue = 0;

            // --- Parse Data ---
            if (float.TryParse(data, out newValue))
            {
                var modelValue = (float)model.GetValue(fieldName);

                // --- If Data is different than model data
                if (newValue != modelValue)
                {
                    Changed = true;
                    Display = newValue.ToString(format);
                    model.GetType().GetProperty(fieldName).SetValue(model, newValue, null);
                }
            }
            // --- Throw if Data not in correct format
            else
                throw new Exception("The data is in the wrong format");
        }

        /// <summary>
        /// Same flow as SetFloatValue with double; the model value must unbox as double, or the
        /// cast throws InvalidCastException.
        /// </summary>
        public void SetDoubleValue(string data, string fieldName, IModel model, string format = "#,##0.00")
        {
            double newValue = 0;

            // --- Parse Data ---
            if (double.TryParse(data, out newValue))
            {
                var modelValue = (double)model.GetValue(fieldName);

                // --- If Data is different than model data
                if (newValue != modelValue)
                {
                    Changed = true;
                    Display = newValue.ToString(format);
                    model.GetType().GetProperty(fieldName).SetValue(model, newValue, null);
                }
            }
            // --- Throw if Data not in correct format
            else
                throw new Exception("The data is in the wrong format");
        }

        /// <summary>
        /// Only the parsed value's date part is compared, so a model value at midnight and input of
        /// the same day at 10:00 count as unchanged; when dates differ, the parsed value is stored
        /// with its time.
        /// </summary>
        public void SetDate(string data, string fieldName, IModel model, string format = "MM/dd/yyyy")
        {
            var modelValue = (DateTime)model.GetValue(fieldName);
            DateTime newValue = DateTime.UtcNow;

            // --- Parse Data ---
            if (DateTime.TryParse(data, out newValue))
            {
                // --- If Data is different than model data
                if (modelValue != newValue.Date)
                {
                    Changed = true;
                    Display = newValue.ToString(format);
                    model.GetType().GetProperty(fieldName).SetValue(model, newValue, null);
                }
            }
            // --- Throw if Data not in correct format
            else
                throw new Exception("The data is in the wrong format");
        }

        public void SetDateTime(string data, string fieldName, IModel model, string format = "MM/dd/yyyy hh:mm tt")
        {
            var modelValue = (DateTime)model.GetValue(fieldName);

            // Empty input clears the field to DateTime.MinValue without touching Display; Changed
            // is assigned, not just set, so it becomes false when the model already held MinValue,
            // even after an earlier change.
            if (data == "")
            {
                Changed = modelValue > DateTime.MinValue;
                model.GetType().GetProperty(fieldName).SetValue(model, DateTime.MinValue, null);
                return;
            }

            // Unlike SetDate, the full value, time included, is compared.
            DateTime newValue = DateTime.UtcNow;

            // --- Parse Data ---
            if (DateTime.TryParse(data, out newValue))
            {
                // --- If Data is different than model data
                if (modelValue != newValue)
                {
                    Changed = true;
                    Display = newValue.ToString(format);
                    model.GetType().GetProperty(fieldName).SetValue(model, newValue, null);
                }
            }
            // --- Throw if Data not in correct format
            else
                throw new Exception("The data is in the wrong format");
        }

        public void SetDateTimeNull(string data, string fieldName, IModel model)
        {
            var modelValue = (DateTime?)model.GetValue(fieldName);

            DateTime newValue = DateTime.UtcNow;

            // --- Parse Data ---
            if (DateTime.TryParse(data, out newValue))
            {
                // The same calendar date means no change even when the time differs, so the stored
                // time is kept.
                if (modelValue.HasValue && modelValue.Value.Date == newValue.Date)
                    return;

                Changed = true;
                Display = newValue.ToString("MM/dd/yyyy");
                model.GetType().GetProperty(fieldName).SetValue(model, newValue, null);
            }
            // --- Throw if Data not empty and not in correct format
            else if (!data.IsNullOrEmpty())
                throw new Exception("The data is in the wrong format");
            else if (modelValue.HasValue)
            {
                // Reached when data fails to parse, IsNullOrEmpty reports it empty and the model
                // holds a value: the property and Display are both cleared to null.
                Changed = true;
                Display = null;
                model.GetType().GetProperty(fieldName).SetValue(model, null, null);
            }
        }

        public void SetStringValue(string data, string fieldName, IModel model)
        {
            var modelValue = model.GetValue(fieldName);

            // --- If Model is Null ---
            if (modelValue == null)
            {
                // --- If Data is not Empty ---
                if (!data.IsNullOrEmpty())
                {
                    // With a null model value, non-empty data is stored untrimmed, so " a " keeps
                    // its spaces.
                    Changed = true;
                    Display = data;
                    model.GetType().GetProperty(fieldName).SetValue(model, data, null);
                }
            }
            else
            {
                // --- If Data is not Empty ---
                if (!data.IsNullOrEmpty())
                    data = data.Trim();

                // Trimmed data is compared, so model "abc" and input " abc " count as unchanged.
                if (data != modelValue.ToString())
                {
                    Changed = true;
                    Display = data;
                    model.GetType().GetProperty(fieldName).SetValue(model, data, null);
                }
            }
        }

        // --- Methods ---
        public override string ToString()
        {
            // Changed shows as "◊", otherwise ".", e.g. "S1 - ◊ - Amount - 5 / 5.00".
            return String.Format("{0} - {1} - {2} - {3} / {4}", Soid, Changed ? "◊" : ".", FieldName, Data, Display);
        }

        /// <summary>
        /// Returns a new instance holding the same nine members, matching the copy constructor.
        /// </summary>
        public UpdateResult ToModel()
        {
            UpdateResult toModel = new UpdateResult
            {
                Changed = Changed,
                CreatedBy = CreatedBy,
                CreatedID = CreatedID,
                CreatedOn = CreatedOn,
                Data = Data,
                Display = Display,
                FieldName = FieldName,
                Soid = Soid,
                Value = Value
            };
            return toModel;
        }
    }
}
