/*
 * Pins down rules of the UtilMethods helpers, PathLocator and RestorationData, using a throwaway
 * temporary folder. The tests cover who may take or release an item's lock file, and how
 * details.xml values are found by element name in any letter case. They also cover how a details
 * group keyed by material is rewritten, and how a path template is cut at its first keyword and
 * filled. Finally, they cover how tooth numbers and restoration descriptions map to numeric codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PSConnector.Utils;
using Xunit;

namespace Tests.PSConnector
{
    public class UtilRulesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "psc-" + Guid.NewGuid().ToString("N"));

        public UtilRulesTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void Lock_IsOwnedByOneUserAndLoadingLockIsReleasedByThePlainName()
        {
            string order = Path.Combine(_dir, "item#1");
            // The lock file sits beside the item path, with ".dental.lock" appended, not inside
            // it.
            string lockFile = Path.Combine(_dir, "item#1.dental.lock");

            Assert.True(UtilMethods.LockLoading(order, "u1", true));
            // The loading lock records the owner as "Loading by " followed by the user.
            Assert.Equal("Loading by u1", File.ReadAllText(lockFile));
            // Another user can neither take nor release the lock.
            Assert.False(UtilMethods.Lock(order, "u2", true));
            Assert.False(UtilMethods.Lock(order, "u2", false));
            // The owner can take a loading lock over as a plain lock and then release it, which
            // deletes the file.
            Assert.True(UtilMethods.Lock(order, "u1", true));
            Assert.True(UtilMethods.Lock(order, "u1", false));
            Assert.False(File.Exists(lockFile));
            // Releasing when no lock file exists returns false.
            Assert.False(UtilMethods.Lock(order, "u1", false));

            // A loading call can neither take over nor release a plain lock.
            Assert.True(UtilMethods.Lock(order, "u1", true));
            Assert.False(UtilMethods.LockLoading(order, "u1", false));
            Assert.True(File.Exists(lockFile));
        }

        [Fact]
        public void GetDetailsValue_FindsElementsIgnoringCaseInFileOrFolder()
        {
            File.WriteAllText(Path.Combine(_dir, "details.xml"),
                "<?xml version=\"1.0\"?><Details><OrderItemRef>item#7</OrderItemRef><UpdatedDate>2026-01-02 03:04:05Z</UpdatedDate></Details>");

            // Given a folder, the lookup reads details.xml inside it; given the file itself, it
            // reads that file. Element names match in any case.
            Assert.Equal("item#7", UtilMethods.GetDetailsValue("orderitemref", _dir));
            Assert.Equal("item#7", UtilMethods.GetDetailsValue("ORDERITEMREF", Path.Combine(_dir, "details.xml")));
            // A missing element and a missing folder both give an empty string, not null or an
            // exception.
            Assert.Equal(string.Empty, UtilMethods.GetDetailsValue("Material", _dir));
            Assert.Equal(string.Empty, UtilMethods.GetDetailsValue("OrderItemRef", Path.Combine(_dir, "none")));

            // The FileInfo here points at a folder, as the single-value lookup allows.
            Dictionary<string, string> values = UtilMethods.GetDetailsValues(new[] { "OrderItemRef", "UpdatedDate", "Colour" }, new FileInfo(_dir));
            // The found value is read back with the lowercase key.
            Assert.Equal("2026-01-02 03:04:05Z", values["updateddate"]);
            // Names with no element are left out, so callers must check for the key before reading
            // it.
            Assert.False(values.ContainsKey("Colour"));
        }

        [Fact]
        public void UpdateDetailsGroup_FillsTheGroupOfTheMaterial()
        {
            string file = Path.Combine(_dir, "details.xml");
            // AutoFillIn holds one Group per Material value, each with its own Details.
            File.WriteAllText(file, "<Details><AutoFillIn><Groups ID=\"Material\">" +
                "<Group Value=\"Titanium\"><Details ID=\"Colour\" Value=\"grey\" /></Group>" +
                "<Group Value=\"Zirconium\"><Details ID=\"Colour\" Value=\"A1\" /></Group>" +
                "</Groups></AutoFillIn></Details>");
            string error = null;
            // Reloads the file on each call and lists a group's Details as ID=Value in document
            // order. Single throws if the group is missing or repeated.
            Func<string, string[]> detailsOf = material => XDocument.Load(file).Descendants("Group")
                .Single(g => (string)g.Attribute("Value") == material).Elements("Details")
                .Select(d => d.Attribute("ID").Value + "=" + d.Attribute("Value").Value).ToArray();

            var zirconium = new Dictionary<string, string> { { "Material", "Zirconium" }, { "Colour", "A2" }, { "Thickness", "0.5" } };
            Assert.True(UtilMethods.UpdateDetailsGroup(file, zirconium, "Material", ref error));
            Assert.Equal(new[] { "Colour=grey" }, detailsOf("Titanium"));
            // The existing Colour is updated in place and keeps its first position, while Material
            // and Thickness are appended. The Titanium group is untouched.
            Assert.Equal(new[] { "Colour=A2", "Material=Zirconium", "Thickness=0.5" }, detailsOf("Zirconium"));

            // A material with no Group gets one of its own.
            var cobalt = new Dictionary<string, string> { { "Material", "Chrome Cobalt" }, { "Colour", "B1" } };
            Assert.True(UtilMethods.UpdateDetailsGroup(file, cobalt, "Material", ref error));
            // A new group's Details follow the dictionary's order, with Material first.
            Assert.Equal(new[] { "Material=Chrome Cobalt", "Colour=B1" }, detailsOf("Chrome Cobalt"));
            Assert.Equal(new[] { "Colour=grey" }, detailsOf("Titanium"));
        }

        [Fact]
        public void PathLocator_RootStopsAtFirstKeywordAndRealPathFillsValues()
        {
            // The expected paths use the platform separator, because PathLocator returns them that
            // way even though OriginalPath uses '/'.
            char s = Path.DirectorySeparatorChar;
            var locator = new PathLocator
            {
                BaseKeywords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "Customer", "" } },
                AddKeywords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "OrderRef", "order#3" } },
            };
            locator.OriginalPath = "/data/orders/Customer/OrderRef/cases";

            // The root stops before Customer, the first keyword, even though Customer has an empty
            // value.
            Assert.Equal($"{s}data{s}orders", locator.RootPath);
            // OrderRef is replaced by its value, while Customer stays as written because its value
            // is empty.
            Assert.Equal($"{s}data{s}orders{s}Customer{s}order#3{s}cases", locator.RealPath);
            // While a base keyword is empty, BasePath is just the root.
            Assert.Equal($"{s}data{s}orders", locator.BasePath);

            locator.BaseKeywords["Customer"] = "Smile Lab";
            // UpdatePathChunks is called after the value changes, so BasePath is rebuilt with both
            // keywords filled and the rest of the path.
            locator.UpdatePathChunks();
            Assert.Equal($"{s}data{s}orders{s}Smile Lab{s}order#3{s}cases", locator.BasePath);

            // TidyUpAddKeywords puts the OrderRef keyword back in RealPath in place of its value,
            // while Customer keeps its base value.
            locator.TidyUpAddKeywords();
            Assert.Equal($"{s}data{s}orders{s}Smile Lab{s}OrderRef{s}cases", locator.RealPath);
        }

        [Fact]
        public void RestorationData_MapsTeethTypesLibrariesAndBridges()
        {
            // 21 maps to 8 and 31 maps to 24; 19 is outside the table and gives -1.
            Assert.Equal(8, RestorationData.GetToothID(21));
            Assert.Equal(24, RestorationData.GetToothID(31));
            Assert.Equal(-1, RestorationData.GetToothID(19));

            var crown = new RestorationData(11);
            // After the type word, the "Lib:Grp:Item" part splits on colons into library, group
            // and item, all lowercased.
            crown.SetRestoration("Crown Lib:Grp:Item");
            // true gives Bridge 1 and false gives 2.
            crown.SetBridgeType(true);
            Assert.Equal(7, crown.ToothID);
            Assert.Equal(3, crown.Restoration);
            Assert.Equal(1, crown.Bridge);
            Assert.Equal(new[] { "lib", "grp", "item" }, new[] { crown.Library, crown.Group, crown.Item });

            // The longest type that begins the description wins.
            var pontic = new RestorationData(12);
            pontic.SetRestoration("Crown Pontic Lib:Grp:Item");
            Assert.Equal(4, pontic.Restoration);
            Assert.Equal("lib", pontic.Library);

            var bar = new RestorationData(41);
            bar.SetRestoration("dental bar");
            bar.SetBridgeType(false);
            // "dental bar" gives Restoration 0 and Type 0. An unrecognised text, shown below, also
            // gives Restoration 0 but Type 2.
            Assert.Equal(0, bar.Restoration);
            Assert.Equal(2, bar.Bridge);
            Assert.Equal(0, bar.Type);

            var unknown = new RestorationData(12);
            unknown.SetRestoration("Something else");
            Assert.Equal(0, unknown.Restoration);
            Assert.Equal(2, unknown.Type);
        }
    }
}
