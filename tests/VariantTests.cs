/*
 * Tests Variant, a typed value that carries a numeric ID or a name, child variants and list items.
 * The tests check that each value type survives a round trip and that numbers and text convert
 * both ways. They cover lookup of children by ID, name, occurrence and index, and the find-or-add
 * member call. They also cover list appends and path search, and a deep Duplicate next to shared
 * references that end with Dispose or Leave.
 */
using Pr22.Exceptions;
using Pr22.Util;
using Xunit;

namespace Pr22.Tests
{
    public class VariantTests
    {
        [Fact]
        public void ValuesGoInAndComeBack()
        {
            Assert.Equal(-7, new Variant(1, -7).ToInt());
            Assert.Equal(1L << 40, new Variant(1, 1L << 40).ToLong());
            Assert.Equal(4000000000u, new Variant(1, 4000000000u).ToUInt());
            Assert.Equal(ulong.MaxValue, new Variant(1, ulong.MaxValue).ToULong());
            Assert.Equal(0.25f, new Variant(1, 0.25f).ToFloat());
            Assert.Equal(2.5e100, new Variant(1, 2.5e100).ToDouble());
            Assert.Equal("árvíz", new Variant(1, "árvíz").ToString());
            Assert.Equal(new[] { 3, -4, 5 }, new Variant(1, new[] { 3, -4, 5 }).ToIntArray());
            Assert.Equal(new byte[] { 0, 255, 7 }, new Variant(1, new byte[] { 0, 255, 7 }).ToByteArray());
            // The Frame fields that are not set are left at their default, and only the set ones
            // are compared.
            var frame = new Variant(1, new Frame { x1 = 1, y1 = 2, x3 = 30, y3 = 40, y4 = 8 }).ToFrame();
            Assert.Equal(new[] { 1, 2, 30, 40, 8 }, new[] { frame.x1, frame.y1, frame.x3, frame.y3, frame.y4 });

            // A Variant can be keyed by a name instead of an ID; a double is typed Float, with a
            // size of 8 and one item.
            var named = new Variant("height", 12.5);
            Assert.Equal("height", named.Name);
            Assert.Equal(Variant.Types.Float, named.Type);
            Assert.Equal(8, named.Size);
            Assert.Equal(1, named.NItems);
            Assert.Equal(0, named.NChildren);
            named.Name = "width";
            named.ID = 77;
            Assert.Equal("width", named.Name);
            Assert.Equal(77, named.ID);
            Assert.Equal(Variant.Types.Null, new Variant(3, Variant.NullT.Null).Type);
        }

        [Fact]
        public void NumbersAndTextConvertBothWays()
        {
            // These conversions are implicit: the Variant converts itself on assignment to string,
            // int and double.
            string text = new Variant(0, 1234);
            int number = new Variant(0, "-56");
            double real = new Variant(0, "0.125");
            Assert.Equal("1234", text);
            Assert.Equal(-56, number);
            Assert.Equal(0.125, real);
            Assert.Equal("1.5", new Variant(0, 1.5).ToString());
            // ulong.MaxValue is not exactly representable as a double, and the expected value is
            // the double it rounds to.
            Assert.Equal(18446744073709551615.0, new Variant(0, ulong.MaxValue).ToDouble());
            // Text that does not parse as a number makes ToInt throw InvalidParameter.
            Assert.Throws<InvalidParameter>(() => new Variant(0, "twelve").ToInt());
            // Text in exponent notation is accepted, and "1e3" reads as 1000.
            Assert.Equal(1000, new Variant(0, "1e3").ToInt());
            // A value without a text form reads as an empty string, and so does an empty array.
            Assert.Equal("", new Variant(0, Variant.NullT.Null).ToString());
            Assert.Equal("", new Variant(0, new byte[0]).ToString());
            // Text is sized in native characters: one for a character beyond 16 bits.
            Assert.Equal(3, new Variant(0, "a\U0001F600").Size);
            // Update can change an integer into text, and Size then follows the new text.
            Assert.Equal(3, new Variant(0, 1).Update("\U0001F600b").Size);
        }

        [Fact]
        public void ChildrenAreFoundByIdNameAndIndex()
        {
            var root = new Variant(0, Variant.NullT.Null);
            root.AddChild(new Variant(10, "first"));
            root.AddChild(new Variant("named", 2));
            root.AddChild(new Variant(10, "second"));
            Assert.Equal(3, root.NChildren);
            // The second argument counts only children with that ID: the named child in between is
            // skipped, so occurrence 1 of ID 10 is "second".
            Assert.Equal("second", root.GetChild(10, 1).ToString());
            Assert.Equal(2, root.GetChild("named", 0).ToInt());
            Assert.Equal("first", root.GetChildByIndex(0).ToString());
            // Only two children have ID 10, so occurrence 2 throws EntryNotFound.
            Assert.Throws<EntryNotFound>(() => root.GetChild(10, 2));
            Assert.Throws<EntryNotFound>(() => root.GetChild("other", 0));

            // member() finds a child, or adds it when it is missing.
            root.member(10).Update("changed");
            root.member(11).Update(5);
            root.member("size").Update(6);
            Assert.Equal("changed", root.GetChild(10, 0).ToString());
            Assert.Equal(5, root.GetChild(11, 0).ToInt());
            Assert.Equal(6, root.GetChild("size", 0).ToInt());
            // The three original children plus those added for 11 and "size" make 5.
            Assert.Equal(5, root.NChildren);
        }

        [Fact]
        public void ListsTakeItemsAndFindByPath()
        {
            var list = new Variant(0, Variant.ListT.List);
            // Adding a Variant to the List property and assigning it back appends one item.
            list.List = list.List + new Variant(0, "a");
            list.AddListItem(new Variant(0, "b"));
            Assert.Equal(2, list.NItems);
            Assert.Equal("a", list[0].ToString());
            Assert.Equal("b", list.GetListItem(1).ToString());
            // Index 2 is past the last of two items.
            Assert.Throws<EntryNotFound>(() => list.GetListItem(2));

            // A null variant turns into a list on the first append; any other value refuses items.
            var empty = new Variant(0, Variant.NullT.Null);
            empty.List = empty.List + new Variant(0, 1);
            Assert.Equal(Variant.Types.List, empty.Type);
            // The test expects two appends chained in one assignment to throw InvalidParameter.
            Assert.Throws<InvalidParameter>(() => list.List = list.List + new Variant(0, 1) + new Variant(0, 2));
            // The test also expects InvalidParameter when another variant's list is assigned here.
            Assert.Throws<InvalidParameter>(() => list.List = empty.List + new Variant(0, 1));
            // An integer Variant takes no list items.
            Assert.Throws<InvalidParameter>(() => new Variant(0, 1).AddListItem(new Variant(0, 2)));

            var info = new Variant(0, Variant.ListT.List);
            var device = new Variant(0, "device");
            device.AddChild(new Variant(0, 0));
            var scanner = new Variant(0, 1);
            scanner.AddChild(new Variant(5, "scanner"));
            device.AddChild(scanner);
            info.AddListItem(device);
            // Per this assertion, the path resolves to the child of the list item whose value is
            // 1, which is the scanner variant holding ID 5.
            Assert.Equal("scanner", info.GetItemByPath("L/V=1").GetChild(5, 0).ToString());
            // No child holds 2, so the path finds nothing and throws EntryNotFound.
            Assert.Throws<EntryNotFound>(() => info.GetItemByPath("L/V=2"));
        }

        [Fact]
        public void DuplicateIsDeepAndReferencesAreCounted()
        {
            var source = new Variant(1, 10);
            source.AddChild(new Variant(2, "child"));
            // Duplicate is deep: changing the copy and the copy's child leaves the source and its
            // child as they were.
            var copy = source.Duplicate();
            copy.Update(20);
            copy.GetChild(2, 0).Update("changed");
            Assert.Equal(10, source.ToInt());
            Assert.Equal("child", source.GetChild(2, 0).ToString());
            // The copy constructor gives another view of the same copy, which shows the changed
            // child.
            Assert.Equal("changed", new Variant(copy).GetChild(2, 0).ToString());

            // Ref gives a second handle to the same value, so disposing the source leaves the
            // other handle valid until Leave.
            var other = source.Ref();
            source.Dispose();
            Assert.False(source.IsValid());
            Assert.Equal(10, other.ToInt());
            other.Leave();
            Assert.False(other.IsValid());
        }
    }
}
