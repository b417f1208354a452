/*
 * Checks the extension helpers on small in-memory inputs: traversal of related items,
 * predicate-based set operations, integer ranges, event raising, exception unpacking, date and
 * number formatting, nullable shortcuts, null-guarded calls, text parsers and reading a whole
 * stream. Each test feeds known values and compares exact results, so the assertions record the
 * ordering, null handling and rounding each helper keeps.
 */
using jalneLin.Filing.CommonLayer.Core;
using jalneLin.Filing.CommonLayer.Core.Extensions;
using Xunit;

namespace CommonLayerTests;

public class HelperTests
{
    /// <summary>
    /// Tree node linked both ways, so traversal can be tried upward through Parent and downward
    /// through Children; ToString gives the name for joined output.
    /// </summary>
    private class Node
    {
        public string Name;
        public Node Parent;
        public List<Node> Children = new List<Node>();
        public override string ToString() => Name;
    }

    [Fact]
    public void EnumerableHelper_IncludeRelatives_FollowsParentsAndChildren()
    {
        var root = new Node { Name = "root" };
        var child = new Node { Name = "child", Parent = root };
        var leaf = new Node { Name = "leaf", Parent = child };
        root.Children.Add(child);
        child.Children.Add(leaf);

        // Traversal yields the start item first, then relatives as reached: via Parent it gives
        // leaf child root, via Children root child leaf. A predicate drops the failing node, here
        // root or leaf, from the result.
        Assert.Equal("leaf child root", string.Join(" ", leaf.ToEnumerable().IncludeRelatives(n => n.Parent)));
        Assert.Equal("leaf child", string.Join(" ", leaf.ToEnumerable().IncludeRelatives(n => n.Parent, n => n.Name != "root")));
        Assert.Equal("root child leaf", string.Join(" ", root.ToEnumerable().IncludeRelatives(n => n.Children)));
        Assert.Equal("root child", string.Join(" ", root.ToEnumerable().IncludeRelatives(n => n.Children, n => n.Name != "leaf")));
        // ContentsToString puts a newline after every item, including the last.
        Assert.Equal("root" + Environment.NewLine + "child" + Environment.NewLine, new[] { root, child }.ContentsToString());
    }

    [Fact]
    public void EnumerableHelper_SetOperationsByPredicate()
    {
        // Two strings count as equal when their first letters match ignoring case, so apple and
        // Avocado are one item for every operation below.
        Func<string, string, bool> sameLetter = (a, b) => char.ToLower(a[0]) == char.ToLower(b[0]);
        var words = new[] { "apple", "Avocado", "banana" };
        var seen = new List<string>();

        words.ForEach(seen.Add);

        Assert.Equal(words, seen);
        Assert.True(words.SequenceEqual(new[] { "a", "a", "b" }, sameLetter));
        Assert.False(words.SequenceEqual(new[] { "a", "b", "b" }, sameLetter));
        // Sequences of different length are unequal even when the shared part matches.
        Assert.False(words.SequenceEqual(new[] { "a", "a" }, sameLetter));
        // Results keep the first input's items in order: Distinct keeps apple over Avocado, Union
        // appends only cherry because b matches banana, and the single-item forms add or remove by
        // the same rule.
        Assert.Equal(new[] { "apple", "banana" }, words.Distinct(sameLetter));
        Assert.Equal(new[] { "banana" }, words.Intersect(new[] { "B" }, sameLetter));
        Assert.Equal(new[] { "apple", "Avocado", "banana", "cherry" }, words.Union(new[] { "b", "cherry" }, sameLetter));
        Assert.Equal(new[] { "banana" }, words.Except(new[] { "a" }, sameLetter));
        Assert.Equal(new[] { "apple", "Avocado", "banana" }, words.Union("b", sameLetter));
        Assert.Equal(new[] { "apple", "Avocado" }, words.Except("B", sameLetter));
    }

    [Fact]
    public void EnumerableHelper_SingleItemForms()
    {
        var numbers = new[] { 1, 2 };

        // Concat with true puts the item in front; Union skips an item already present and Except
        // removes it, with or without a comparer.
        Assert.Equal(new[] { 1, 2, 3 }, numbers.Concat(3));
        Assert.Equal(new[] { 3, 1, 2 }, numbers.Concat(3, true));
        Assert.Equal(new[] { 1, 2 }, numbers.Union(2));
        Assert.Equal(new[] { 1, 2, 3 }, numbers.Union(3, EqualityComparer<int>.Default));
        Assert.Equal(new[] { 1 }, numbers.Except(2));
        Assert.Equal(new[] { 2 }, numbers.Except(1, EqualityComparer<int>.Default));
    }

    [Fact]
    public void IntHelpers_CountUpOrDown_AndMaxOrDefault()
    {
        // To counts down when the start is above the end; MaxOrDefault gives 0 for an empty array.
        Assert.Equal(new[] { 1, 2, 3 }, 1.To(3));
        Assert.Equal(new[] { 3, 2, 1 }, 3.To(1));
        Assert.Equal(5, new[] { 5, -1 }.MaxOrDefault());
        Assert.Equal(0, Array.Empty<int>().MaxOrDefault());
    }

    [Fact]
    public void EventHandlerHelper_RaisesWithSenderAndArgs_AndIgnoresNull()
    {
        var calls = new List<(object, EventArgs)>();
        EventHandler handler = (s, e) => calls.Add((s, e));
        EventHandler<UnhandledExceptionEventArgs> typed = (s, e) => calls.Add((s, e));
        var args = new EventArgs();

        // Raise fills in a null sender and EventArgs.Empty when they are not given; raising
        // through a null handler does nothing, so only four calls are recorded.
        handler.Raise();
        handler.Raise("sender");
        handler.Raise(args);
        typed.Raise("typed", new UnhandledExceptionEventArgs("x", false));
        ((EventHandler)null).Raise("nobody");
        ((EventHandler<EventArgs>)null).Raise("nobody", args);

        Assert.Equal(((object)null, EventArgs.Empty), calls[0]);
        Assert.Equal(("sender", EventArgs.Empty), calls[1]);
        Assert.Equal(((object)null, args), calls[2]);
        Assert.Equal("typed", calls[3].Item1);
        Assert.Equal(4, calls.Count);
    }

    [Fact]
    public void ExceptionHelper_UnpacksInnermostFirst()
    {
        Exception thrown;
        try { throw new InvalidOperationException("outer", new ArgumentException("inner")); }
        catch (Exception ex) { thrown = ex; }

        var nl = Environment.NewLine;
        // Messages come innermost first, each followed by a newline; with traces a blank line
        // separates entries and the stack trace names this test method.
        Assert.Equal("inner" + nl + "outer" + nl, thrown.UnpackToString(true));
        var withTraces = thrown.UnpackToString();
        Assert.StartsWith("inner" + nl + nl + "outer" + nl, withTraces);
        Assert.Contains(nameof(ExceptionHelper_UnpacksInnermostFirst), withTraces);
    }

    [Fact]
    public void DateAndNumberHelpers()
    {
        // Recency truncates: 3.5 hours reads as 3 hours, 2.5 minutes as 2 minutes, and 30 hours as
        // 1 day in the singular.
        Assert.Equal("3 hours ago", DateTime.UtcNow.AddHours(-3.5).Recency());
        Assert.Equal("1 day ago", DateTime.UtcNow.AddHours(-30).Recency());
        Assert.Equal("2 minutes ago", DateTime.UtcNow.AddMinutes(-2.5).Recency());
        Assert.Equal("0 seconds ago", DateTime.UtcNow.Recency());
        // Noon UTC becomes 04:00 in winter and 05:00 in summer, so ToPST follows daylight saving.
        Assert.Equal(new DateTime(2026, 1, 15, 4, 0, 0), new DateTime(2026, 1, 15, 12, 0, 0, DateTimeKind.Utc).ToPST());
        Assert.Equal(new DateTime(2026, 7, 15, 5, 0, 0), new DateTime(2026, 7, 15, 12, 0, 0, DateTimeKind.Utc).ToPST());
        // These pairs fit weeks that start on Sunday, with a week crossing the new year counted in
        // the year holding four or more of its days: a Saturday-to-Sunday step moves from week 1
        // to 2, and a three-day new-year stub stays in the old year's week 53.
        Assert.Equal((1, 2), (new DateTime(2026, 1, 10).WeekOfYear(), new DateTime(2026, 1, 11).WeekOfYear()));
        Assert.Equal((53, 53), (new DateTime(2025, 12, 31).WeekOfYear(), new DateTime(2026, 1, 1).WeekOfYear()));
        Assert.Equal((52, 1), (new DateTime(2026, 12, 30).WeekOfYear(), new DateTime(2024, 12, 31).WeekOfYear()));
        Assert.Equal(2.35, 2.346m.ToDouble(2));
    }

    [Fact]
    public void NullableUtils()
    {
        bool? yes = true, no = false, none = null;
        int? five = 5, noInt = null;
        long? seven = 7, noLong = null;
        DateTime? noDate = null;

        // IsTrue and IsFalse are false for null, while IsNullOrFalse and IsNullOr treat null as a
        // match.
        Assert.Equal((true, false, false), (yes.IsTrue(), no.IsTrue(), none.IsTrue()));
        Assert.Equal((false, true, false), (yes.IsFalse(), no.IsFalse(), none.IsFalse()));
        Assert.Equal((false, true, true), (yes.IsNullOrFalse(), no.IsNullOrFalse(), none.IsNullOrFalse()));
        Assert.Equal((true, false, true, true), (five.Is(5), noInt.Is(5), noInt.IsNullOr(1), five.IsNullOr(5)));
        Assert.Equal((5, 0, 9), (five.GetValueOrDefault(), noInt.GetValueOrDefault(), noInt.GetValueOrDefault(9)));
        Assert.Equal((true, false, true), (seven.Is(7), noLong.Is(7), noLong.IsNullOr(1L)));
        Assert.Equal((7L, 0L, 9L), (seven.GetValueOrDefault(), noLong.GetValueOrDefault(), noLong.GetValueOrDefault(9L)));
        Assert.Equal(new DateTime(), noDate.GetValueOrDefault());
        Assert.Equal(DateTime.MaxValue, noDate.GetValueOrDefault(DateTime.MaxValue));
    }

    [Fact]
    public void ObjectHelper_NullGuardsAndConversion()
    {
        string text = "abc", missing = null;
        var called = false;

        // The action form runs only for a non-null target; the function forms give null for a null
        // target, the Struct variant wrapping a value-type result as nullable.
        missing.WhenNotNull(s => { called = true; });
        Assert.False(called);
        text.WhenNotNull(s => { called = true; });
        Assert.True(called);
        Assert.Equal("ABC", text.WhenNotNull(s => s.ToUpper()));
        Assert.Null(missing.WhenNotNull(s => s.ToUpper()));
        Assert.Equal(3, text.WhenNotNullStruct(s => s.Length));
        Assert.Null(missing.WhenNotNullStruct(s => s.Length));
        Assert.Equal(new[] { "abc" }, text.ToEnumerable());
        Assert.Equal(12, "12".ConvertTo(typeof(int?)));
        Assert.Equal(1.5m, "1.5".ConvertTo(typeof(decimal)));
    }

    [Fact]
    public void ObjectHelper_ParsersGiveNullForBlankOrUnparsableText()
    {
        Assert.Equal((12L, 12, (short)12, 1.5m, 1.5), (ObjectHelper.GetLongValue("12"), ObjectHelper.GetIntValue("12"), ObjectHelper.GetShortValue("12"), ObjectHelper.GetDecimalValue("1.5"), ObjectHelper.GetDoubleValue("1.5")));
        Assert.Equal(new DateTime(2026, 3, 4), ObjectHelper.GetDateTimeValue("2026-03-04"));
        // Whitespace and non-numeric text give null rather than an exception, and 70000 overflows
        // short, so it gives null too.
        foreach (var text in new[] { " ", "x" })
        {
            Assert.Null(ObjectHelper.GetLongValue(text));
            Assert.Null(ObjectHelper.GetIntValue(text));
            Assert.Null(ObjectHelper.GetShortValue(text));
            Assert.Null(ObjectHelper.GetDecimalValue(text));
            Assert.Null(ObjectHelper.GetDoubleValue(text));
            Assert.Null(ObjectHelper.GetDateTimeValue(text));
        }
        Assert.Null(ObjectHelper.GetShortValue("70000"));
    }

    [Fact]
    public void StreamHelper_ReadsEverything()
    {
        // The byte cast wraps, so 256 becomes 0 again; the stream must come back whole and in
        // order.
        var bytes = Enumerable.Range(0, 25000).Select(i => (byte)i).ToArray();

        Assert.Equal(bytes, new MemoryStream(bytes).ReadToEnd());
    }
}
