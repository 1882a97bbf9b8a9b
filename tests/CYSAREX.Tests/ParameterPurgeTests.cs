/*
 * Calls ParameterPurgerService the way the purge window does, on documents built inside each test.
 * CollectPurgeItems lists bound, orphaned, global and family parameters, each with its scope, kind
 * and category text. PurgeParameters deletes the rows passed to it and counts the deletions and
 * failures. The project test also checks which of two same-named elements a purge removes. The
 * family test removes a parameter between listing and purging.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace CYSAREX.Tests
{
    // The purge window lists CollectPurgeItems, ticks rows and passes the ticked deletable ones to PurgeParameters.
    public class ParameterPurgeTests
    {
        private static CategorySet Cats(Document doc, params BuiltInCategory[] bics)
        {
            var set = new CategorySet();
            foreach (var b in bics) set.Insert(Category.GetCategory(doc, b));
            return set;
        }

        [Fact]
        public void Project_bindings_orphans_and_globals_are_listed_then_purged()
        {
            var doc = new Document();
            using (var t = new Transaction(doc, "model"))
            {
                t.Start();
                doc.ParameterBindings.Insert(new InternalDefinition("Fire Rating", StorageType.String), new InstanceBinding(Cats(doc, BuiltInCategory.OST_Walls)), BuiltInParameterGroup.PG_DATA);
                doc.ParameterBindings.Insert(new InternalDefinition("Finish", StorageType.String),
                    new TypeBinding(Cats(doc, BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows)));
                var old = new InternalDefinition("Old Note", StorageType.String);
                doc.ParameterBindings.Insert(old, new InstanceBinding(Cats(doc, BuiltInCategory.OST_Walls)));
                // Removing the binding leaves the definition's ParameterElement in place, so Old
                // Note is still listed, as an orphan.
                doc.ParameterBindings.Remove(old);
                GlobalParameter.Create(doc, "Site Level", SpecTypeId.Number);
                t.Commit();
            }

            var items = ParameterPurgerService.CollectPurgeItems(doc);
            var byName = items.ToDictionary(i => i.Name);
            // Four rows: the two bound parameters, the orphan and the global.
            Assert.Equal(4, items.Count);
            Assert.Equal((ParameterBindingScope.Instance, ParameterTypeKind.Project, "Walls", "Data"),
                (byName["Fire Rating"].BindingScope, byName["Fire Rating"].TypeKind, byName["Fire Rating"].BoundCategoriesDisplay, byName["Fire Rating"].GroupName));
            // With four categories, the text lists the first three and then the count.
            Assert.Equal((ParameterBindingScope.Type, "Walls、Floors、Doors 等 4 個類別"), (byName["Finish"].BindingScope, byName["Finish"].BoundCategoriesDisplay));
            Assert.Equal((ParameterTypeKind.Project, "(孤兒參數，尚未綁定任何類別)"), (byName["Old Note"].TypeKind, byName["Old Note"].BoundCategoriesDisplay));
            Assert.Equal((ParameterBindingScope.Global, ParameterTypeKind.Global), (byName["Site Level"].BindingScope, byName["Site Level"].TypeKind));
            Assert.All(items, i => Assert.NotNull(i.ParameterElementId));

            // Like the window, this ticks every deletable row and passes only the ticked deletable
            // ones.
            foreach (var i in items) i.IsSelected = i.IsDeletable;
            var result = ParameterPurgerService.PurgeParameters(doc, items.Where(x => x.IsSelected && x.IsDeletable).ToList());

            Assert.Equal((4, 4, 0), (result.TotalSelected, result.DeletedCount, result.FailedCount));
            // All four are gone: no binding is left to iterate, no ParameterElement remains and a
            // fresh listing is empty.
            Assert.False(doc.ParameterBindings.ForwardIterator().MoveNext());
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(ParameterElement)));
            Assert.Empty(ParameterPurgerService.CollectPurgeItems(doc));

            // An unbound element with the name of a bound parameter is not the one the bound row deletes.
            doc = new Document();
            using (var t = new Transaction(doc, "model"))
            {
                t.Start();
                var unbound = new InternalDefinition("Width", StorageType.Double);
                doc.ParameterBindings.Insert(unbound, new InstanceBinding(Cats(doc, BuiltInCategory.OST_Walls)));
                doc.ParameterBindings.Remove(unbound);
                doc.ParameterBindings.Insert(new InternalDefinition("Width", StorageType.Double), new InstanceBinding(Cats(doc, BuiltInCategory.OST_Doors)));
                t.Commit();
            }
            // kept is the first ParameterElement collected, and it must be the only one left after
            // every listed row is purged. Both elements carry the name Width, so a lookup by name
            // alone could pick either.
            var kept = new FilteredElementCollector(doc).OfClass(typeof(ParameterElement)).First().Id;
            // Every collected row is passed, deletable or not.
            ParameterPurgerService.PurgeParameters(doc, ParameterPurgerService.CollectPurgeItems(doc));
            Assert.Equal(kept, new FilteredElementCollector(doc).OfClass(typeof(ParameterElement)).Single().Id);
        }

        [Fact]
        public void Family_parameters_are_purged_and_one_gone_meanwhile_is_reported()
        {
            var doc = new Document();
            var fm = new FamilyManager(doc);
            using (var t = new Transaction(doc, "family"))
            {
                t.Start();
                fm.AddParameter(new InternalDefinition("Depth", StorageType.Double), false);
                // Depth is a type parameter and Label an instance one, as the display text below
                // shows.
                fm.AddParameter(new InternalDefinition("Label", StorageType.String), true);
                t.Commit();
            }

            var items = ParameterPurgerService.CollectPurgeItems(doc);
            Assert.Equal(new[] { "Depth", "Label" }, items.Select(i => i.Name));
            Assert.Equal(new[] { "Family Parameter (Type)", "Family Parameter (Instance)" }, items.Select(i => i.BoundCategoriesDisplay));
            Assert.All(items, i => Assert.Equal(ParameterTypeKind.Family, i.TypeKind));

            using (var t = new Transaction(doc, "someone else"))
            {
                t.Start();
                // Label is removed after the listing, so the purge receives a row whose parameter
                // no longer exists.
                fm.RemoveParameter(fm.Parameters.Single(p => p.Definition.Name == "Label"));
                t.Commit();
            }
            var result = ParameterPurgerService.PurgeParameters(doc, items);

            // Both rows count as selected. Depth is deleted, and Label fails with a message naming
            // it while the run carries on.
            Assert.Equal((2, 1, 1), (result.TotalSelected, result.DeletedCount, result.FailedCount));
            Assert.Equal(new[] { "Depth" }, result.DeletedNames);
            Assert.Equal(new[] { "找不到對應的 FamilyParameter：Label" }, result.ErrorMessages);
            Assert.Empty(fm.Parameters);
        }
    }
}
