/*
 * Pins down the model and reflection helpers: the Base64 password wrapper, member access and type
 * queries through TypeHelper, UpdateResult turning input text into typed property values, and
 * ChangeRequest formatting. Foo offers one member of each kind for reflection to reach, and Item
 * implements IModel by reading properties through reflection, so SetValue can be tried across
 * bool, int, float, long, double, date, nullable date and string properties.
 */
using System.Data;
using System.Reflection;
using jalneLin.Filing.CommonLayer.Core;
using jalneLin.Filing.CommonLayer.Core.Utility;
using Xunit;

namespace CommonLayerTests;

public class ModelTests
{
    public class Foo
    {
        public int Field;
        /// <summary>
        /// Private and initialized, so it checks both NonPublic lookup and whether CreateInstance
        /// runs initializers.
        /// </summary>
        private int _secret = 7;
        public string Name { get; set; }
        public event EventHandler Changed;

        public Foo() { }
        public Foo(int field) { Field = field; }

        public static int StaticMethod(int x) => x * 2;
        public int Twice(int x) => x * 2;

        [APIVerb(Verb = "GET")]
        public void Get() { }
    }

    public class Item : IModel
    {
        public bool Active { get; set; }
        public int Count { get; set; }
        public float Amount { get; set; }
        public long Big { get; set; }
        public double Rate { get; set; }
        public DateTime When { get; set; }
        public DateTime? Due { get; set; }
        public string Name { get; set; }

        public object GetValue(string fieldName) => GetType().GetProperty(fieldName).GetValue(this);
        public string ToCardString() => null;
        public string ToRowString() => null;
    }

    [Fact]
    public void Password_KeepsTheBase64_AndMatches()
    {
        var password = new Password("sécret");
        IModel copy = password.ToModel();

        // Value is the Base64 of the UTF-8 bytes and Match is exact, so the unaccented spelling
        // fails. The model copy exposes the value under Password and null for any other name; the
        // copy constructor keeps the value and the empty one leaves it null.
        Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("sécret")), password.Value);
        Assert.True(password.Match("sécret"));
        Assert.False(password.Match("secret"));
        Assert.Equal(password.Value, copy.GetValue("Password"));
        Assert.Equal(password.Value, new Password(password).Value);
        Assert.Null(copy.GetValue("Other"));
        Assert.Null(new Password().Value);
    }

    [Fact]
    public void TypeHelper_InvokeMember_OnFieldsPropertiesMethodsAndEvents()
    {
        // InvokeConstructor picks the constructor matching the argument, here the int one. With a
        // trailing value InvokeMember writes a property or field, and for an event it raises it
        // with the extra arguments as sender and args.
        var foo = (Foo)typeof(Foo).InvokeConstructor(5);
        var raised = 0;
        foo.Changed += (s, e) => raised++;

        typeof(Foo).InvokeMember("Name", foo, "bar");
        typeof(Foo).InvokeMember("Field", foo, 6);
        typeof(Foo).InvokeMember("Changed", foo, foo, EventArgs.Empty);

        Assert.Equal(("bar", 6, 1), (foo.Name, foo.Field, raised));
        // Without a value it reads; for methods the extra arguments are call arguments, a null
        // target reaches static methods, and explicit BindingFlags narrow the search, NonPublic
        // reaching the private field.
        Assert.Equal("bar", typeof(Foo).InvokeMember("Name", foo));
        Assert.Equal(6, typeof(Foo).InvokeMember("Field", foo));
        Assert.Equal(8, typeof(Foo).InvokeMember("Twice", foo, 4));
        Assert.Equal(6, typeof(Foo).InvokeMember("StaticMethod", null, 3));
        Assert.Equal(6, typeof(Foo).InvokeMember("StaticMethod", null, BindingFlags.Static, 3));
        Assert.Equal(8, typeof(Foo).InvokeMember("Twice", foo, BindingFlags.Instance, 4));
        Assert.Equal(7, typeof(Foo).InvokeMember("_secret", foo, BindingFlags.NonPublic));
        Assert.Equal(5, ((Foo)typeof(Foo).InvokeConstructor(BindingFlags.Public, 5)).Field);
    }

    [Fact]
    public void TypeHelper_InvokeMember_ErrorCases()
    {
        var foo = new Foo();

        // Each misuse throws its own message: an empty name, a Static flag on a constructor, an
        // Instance flag with no target, and a member outside the given flags or absent altogether.
        Assert.Contains("memberName must be defined", Assert.Throws<Exception>(() => typeof(Foo).InvokeMember("", foo)).Message);
        Assert.Contains("Cannot invoke a static member", Assert.Throws<Exception>(() => typeof(Foo).InvokeConstructor(BindingFlags.Static)).Message);
        Assert.Contains("Cannot invoke an instance member", Assert.Throws<Exception>(() => typeof(Foo).InvokeMember("Twice", null, BindingFlags.Instance, 4)).Message);
        Assert.Contains("Could not find", Assert.Throws<Exception>(() => typeof(Foo).InvokeMember("_secret", foo, BindingFlags.Public)).Message);
        Assert.Contains("Could not find", Assert.Throws<Exception>(() => typeof(Foo).InvokeMember("StaticMethod", foo, BindingFlags.Instance, 3)).Message);
        Assert.Contains("Could not find", Assert.Throws<Exception>(() => typeof(Foo).InvokeMember("Missing", foo)).Message);
    }

    [Fact]
    public void TypeHelper_TypeQueries()
    {
        // The attribute is found by member name on the type, or read straight from a MemberInfo,
        // giving null when absent.
        Assert.Equal("GET", typeof(Foo).GetCustomAttribute<APIVerbAttribute>("Get").Verb);
        Assert.Null(TypeHelper.GetCustomAttribute<APIVerbAttribute>(typeof(Foo).GetMethod("Twice")));
        // Each primitive maps to its C# keyword name and a SQL Server column type; DateTime has no
        // keyword and keeps its type name.
        Assert.Equal(("long", SqlDbType.BigInt), (typeof(long).GetPrimitiveName(), typeof(long).GetSqlDbType()));
        Assert.Equal(("float", SqlDbType.Real), (typeof(float).GetPrimitiveName(), typeof(float).GetSqlDbType()));
        Assert.Equal(("DateTime", SqlDbType.DateTime), (typeof(DateTime).GetPrimitiveName(), typeof(DateTime).GetSqlDbType()));
        Assert.True(typeof(List<int>).IsExtendsOrImplements(typeof(IEnumerable<int>)));
        Assert.False(typeof(int).IsExtendsOrImplements(typeof(string)));
        // Without the third argument only the type's own generic definition counts; passing true
        // also checks implemented interfaces.
        Assert.True(typeof(List<int>).IsOfGenericTypeDefinition(typeof(List<>)));
        Assert.False(typeof(List<int>).IsOfGenericTypeDefinition(typeof(IEnumerable<>)));
        Assert.True(typeof(List<int>).IsOfGenericTypeDefinition(typeof(IEnumerable<>), true));
        // The search climbs from DerivedDictionary to its closed base type; a closed type as the
        // target gives null.
        Assert.Equal(typeof(Dictionary<string, int>), typeof(DerivedDictionary).FindGenericTypeImplementation(typeof(Dictionary<,>)));
        Assert.Null(typeof(List<int>).FindGenericTypeImplementation(typeof(List<int>)));
        // The zero shows CreateInstance skipped field initializers for this object.
        var blank = (Foo)typeof(Foo).CreateInstance();
        Assert.Equal(0, typeof(Foo).InvokeMember("_secret", blank));
    }

    private class DerivedDictionary : Dictionary<string, int> { }

    [Fact]
    public void UpdateResult_SetValue_ChangesTheModelFromText()
    {
        var item = new Item { Count = 1, Name = "old", Due = new DateTime(2026, 1, 1) };
        // The thousands separator is parsed away, so Count becomes 1234, the result is marked
        // changed and the display drops the grouping. ToString joins id, a marker, field name, raw
        // data and display; the copy constructor and ToModel reproduce that string.
        var result = new UpdateResult { Soid = "S1", FieldName = "Count", Data = "1,234" };

        result.SetValue("Count", "1,234", item);

        Assert.Equal((1234, true, "1234"), (item.Count, result.Changed, result.Display));
        Assert.Equal("S1 - ◊ - Count - 1,234 / 1234", result.ToString());
        var copy = new UpdateResult(result);
        var model = result.ToModel();
        Assert.Equal(result.ToString(), copy.ToString());
        Assert.Equal(result.ToString(), model.ToString());
    }

    [Fact]
    public void UpdateResult_SetValue_ByType()
    {
        var item = new Item { Name = "old", Due = new DateTime(2026, 1, 1), When = new DateTime(2026, 2, 3, 4, 5, 0) };

        var same = new UpdateResult();
        // Trimmed text equal to the old value counts as no change, and the nullable date matches
        // despite a different time, so it is compared by day.
        same.SetValue("Name", " old ", item);
        same.SetValue("Due", "2026-01-01 10:00", item);
        same.SetValue("When", "2026-02-03 04:05", item);
        Assert.False(same.Changed);

        // Empty text clears a date to its minimum, or a nullable date to null with a null display;
        // a float shows two decimals.
        new UpdateResult().SetValue("Active", "true", item);
        new UpdateResult().SetValue("Name", " new ", item);
        new UpdateResult().SetValue("When", "", item);
        var amount = new UpdateResult();
        amount.SetValue("Amount", "2.5", item);
        var due = new UpdateResult();
        due.SetValue("Due", "", item);

        Assert.Equal((true, "new", DateTime.MinValue, 2.5f, (DateTime?)null), (item.Active, item.Name, item.When, item.Amount, item.Due));
        Assert.Equal((true, "2.50"), (amount.Changed, amount.Display));
        Assert.Equal((true, null), (due.Changed, due.Display));
        var cleared = new UpdateResult();
        // Null text clears a string property and counts as a change.
        cleared.SetValue("Name", null, item);
        Assert.Equal((true, null), (cleared.Changed, item.Name));
        // SetValue reports the long property as not found, and text that fails to parse as bool,
        // int, float or date raises the wrong-format message.
        Assert.Equal("Field not found", Assert.Throws<Exception>(() => new UpdateResult().SetValue("Big", "1", item)).Message);
        foreach (var field in new[] { "Active", "Count", "Amount", "When" })
        {
            Assert.Equal("The data is in the wrong format", Assert.Throws<Exception>(() => new UpdateResult().SetValue(field, "x", item)).Message);
        }
    }

    [Fact]
    public void UpdateResult_TypedSetters_NotReachedBySetValue()
    {
        var item = new Item { When = new DateTime(2026, 1, 1) };
        var date = new UpdateResult();
        var number = new UpdateResult();

        // Called directly, SetDate shows only the date as month/day/year, and SetDoubleValue shows
        // two decimals with a thousands separator.
        date.SetDate("2026-01-02 13:00", "When", item);
        number.SetDoubleValue("1234.5", "Rate", item);

        Assert.Equal((true, "01/02/2026"), (date.Changed, date.Display));
        Assert.Equal((1234.5, true, "1,234.50"), (item.Rate, number.Changed, number.Display));
    }

    [Fact]
    public void ChangeRequest_ToString()
    {
        var request = new ChangeRequest { UserName = "ann", UserSoid = "U1", ObjectSoid = "O1", FieldName = "Name", Data = "x" };

        // User name, id in brackets, then object id, field and data separated by bars.
        Assert.Equal("ann [U1] : O1 | Name | x", request.ToString());
    }
}
