/*
 * Exercises each data module reached through Root.Data against a server run in the same process,
 * with one test per operation followed by its edge cases. Each test opens a DataWorld, usually
 * logs in as the admin, and blocks on every returned operation with Wait, or with WaitFail where
 * the exception type is then checked. Persistence is checked by closing the client and opening a
 * second DataWorld on the first one's port with startServer: false. Reusing world.Folder keeps the
 * client's disk cache, a "-second" folder starts with an empty one so reads must reach the server,
 * and stopping the server first checks offline reads from the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxvoNo.Common;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces;
using UnityEngine;
using Xunit;
using Image = IxvoNo.DTS.Image;
using RootOf = IxvoNo.Root.Root;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the data layer through Root.Data's modules against the server stand-in in-process: one test per job, then its rules
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class DataTests
    {
        /// <summary>
        /// Every call goes through the static root and is re-read through this property each time.
        /// No test keeps a module reference across DataWorld instances.
        /// </summary>
        private static IData Data => RootOf.Data;

        #region categories (J7-J10)

        /// <summary>
        /// The expected order follows the seeded order field and not the name. Sorted by name,
        /// "Furniture" would come before "Walls".
        /// </summary>
        [Fact]
        public void GlobalCategoriesComeSortedByOrder()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var list = world.Wait(Data.Categories.GetGlobal());
                Assert.Equal(new[] { "Walls", "Furniture", "Graphics and lighting" }, list.categories.Select(c => c.name));
            }
        }

        /// <summary>
        /// A team with no categories of its own reads back empty, and its active list falls back to
        /// the three global ones.
        /// </summary>
        [Fact]
        public void ActiveCategoriesAreTheTeamsOnceItHasAnyElseTheGlobalOnes()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                Assert.Empty(world.Wait(Data.Categories.GetTeam(DataWorld.AdminTeamId)).categories);
                Assert.Equal(3, world.Wait(Data.Categories.GetActive(DataWorld.AdminTeamId)).categories.Count);
            }
        }

        [Fact]
        public void TeamCategoryIsAddedAndReadBackAndThenInForce()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // "Second" is added before "First" with orders 2 and 1. Reading back "First,
                // Second" therefore shows the list is sorted by order and not by insertion.
                var second = new CategoriesList.CategoryInfo { id = Guid.NewGuid(), name = "Second", order = 2, products = new GuidSerializable[0] };
                var first = new CategoriesList.CategoryInfo { id = Guid.NewGuid(), name = "First", order = 1, products = new GuidSerializable[0] };
                world.Wait(Data.Categories.AddTeam(DataWorld.AdminTeamId, second));
                world.Wait(Data.Categories.AddTeam(DataWorld.AdminTeamId, first));

                Assert.Equal(new[] { "First", "Second" }, world.Wait(Data.Categories.GetTeam(DataWorld.AdminTeamId)).categories.Select(c => c.name));
                // Once the team has any category, the active list is the team's two and no longer
                // the three global ones.
                Assert.Equal(new[] { "First", "Second" }, world.Wait(Data.Categories.GetActive(DataWorld.AdminTeamId)).categories.Select(c => c.name));
            }
        }

        [Fact]
        public void GlobalCategoryIsAddedEditedAndDeletedOnTheServer()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                world.Wait(Data.Categories.GetGlobal());
                var category = new CategoriesList.CategoryInfo { id = Guid.NewGuid(), name = "Flooring", order = 5, products = new GuidSerializable[0] };
                // The new global category is sent to the server and shows up in the next global
                // read.
                world.Wait(Data.Categories.AddGlobal(category));
                Assert.Contains("Flooring", world.Wait(Data.Categories.GetGlobal()).categories.Select(c => c.name));

                category.name = "Floors";
                world.Wait(Data.Categories.EditGlobal(category));
                world.CloseClient();

                // The second world reuses the folder and connects to the first world's
                // still-running server, which is why startServer is false and the port is passed
                // on.
                using (var again = new DataWorld(world.Folder, startServer: false, port: world.Port))
                {
                    again.LoginAsAdmin();
                    Assert.Contains("Floors", again.Wait(Data.Categories.GetGlobal()).categories.Select(c => c.name));
                    // Deleting by id removes the category from the list read straight after.
                    again.Wait(Data.Categories.DeleteGlobal(category.id));
                    Assert.DoesNotContain("Floors", again.Wait(Data.Categories.GetGlobal()).categories.Select(c => c.name));
                    again.CloseClient();
                }
            }
        }

        #endregion

        [Fact]
        public void BlockedProductAndCategorySyncNeverAsksTheServer()
        {
            // A fresh temporary folder per run keeps this configuration file from reaching other
            // tests.
            string folder = Path.Combine(Path.GetTempPath(), "ixvono-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "client", "TypedCache"));
            // The configuration is written into the client's typed cache before the world starts,
            // so it is in force from the first request.
            File.WriteAllText(Path.Combine(folder, "client", "TypedCache", "IxvoNo.Configuration.TestTools.json"), "{\"blockServerProductsAndCategoriesUpdate\":true}");
            using (var world = new DataWorld(folder))
            {
                world.LoginAsAdmin();
                // With the block set, each product and category read fails with
                // DisconnectException even though the login succeeded.
                Assert.IsType<DisconnectException>(world.WaitFail(Data.Categories.GetGlobal()));
                Assert.IsType<DisconnectException>(world.WaitFail(Data.Categories.GetTeam(DataWorld.AdminTeamId)));
                Assert.IsType<DisconnectException>(world.WaitFail(Data.Products.GetAll()));
            }
        }

        #region clients and documents (J11-J19)

        [Fact]
        public void ClientIsAddedAndReadBackFromTheServer()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var kit = new ClientCreationKit { id = Guid.NewGuid(), name = "Acme", contactName = "Ann", contactInfo = "ann@acme", logoId = Guid.Empty };
                world.Wait(Data.Clients.Add(kit));

                // The client reads back with the given name, the given contact name and no
                // documents yet.
                var client = world.Wait(Data.Clients.Get(kit.id, true));
                Assert.Equal("Acme", client.name);
                Assert.Equal("Ann", client.contactName);
                Assert.Empty(client.documents);
            }
        }

        [Fact]
        public void DocumentIsCreatedItsRevisionSavedAndReadBack()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                Guid clientId = AddClient(world);
                Guid documentId = Guid.NewGuid();
                world.Wait(Data.Documents.Create(clientId, documentId));
                // A freshly created document has no revisions until one is saved.
                Assert.False(world.Wait(Data.Documents.Get(documentId, true)).HasRevisions);

                var revision = new DocumentRevisionInfo(Guid.NewGuid(), DataWorld.AdminId, new RevisionData { Name = "Stand A", Description = "first draft" });
                world.Wait(Data.Documents.SaveRevision(clientId, documentId, revision));
                // Saving a revision also lists the document under its client, named after the
                // revision's Name.
                Assert.Contains(world.Wait(Data.Clients.Get(clientId)).documents, d => d.id == documentId && d.name == "Stand A");
                // The saved revision is at once in the local cache, which the second client below
                // is checked not to have.
                Assert.True(Data.Documents.RevisionAvailableInCache(revision.id));
                world.CloseClient();

                // a second client with an empty cache gets it all from the server
                using (var again = new DataWorld(world.Folder + "-second", startServer: false, port: world.Port))
                {
                    again.LoginAsAdmin();
                    Assert.False(Data.Documents.RevisionAvailableInCache(revision.id));
                    var read = again.Wait(Data.Documents.GetRevisionByDocumentId(documentId));
                    // Both ids are converted to Guid before comparing, since the revision id is
                    // held in its serializable form.
                    Assert.Equal((Guid)revision.id, (Guid)read.id);
                    Assert.Equal("Stand A", read.Data.Name);
                    Assert.Equal("first draft", read.Data.Description);
                    // The document is flagged as having the admin's own revisions, because the
                    // admin saved the revision read here.
                    Assert.True(again.Wait(Data.Documents.Get(documentId)).hasMyRevisions);
                    again.CloseClient();
                }
            }
        }

        [Fact]
        public void LatestRevisionIsTheLastSaved()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                Guid clientId = AddClient(world);
                Guid documentId = Guid.NewGuid();
                world.Wait(Data.Documents.Create(clientId, documentId));
                // Three revisions are saved in turn, each waited for before the next is sent.
                foreach (string name in new[] { "one", "two", "three" })
                    world.Wait(Data.Documents.SaveRevision(clientId, documentId, new DocumentRevisionInfo(Guid.NewGuid(), DataWorld.AdminId, new RevisionData { Name = name })));

                // The latest revision is the last one saved ("three"). All three are kept, and
                // none replaces an earlier one.
                Assert.Equal("three", world.Wait(Data.Documents.GetRevisionByDocumentId(documentId)).Data.Name);
                Assert.Equal(3, world.Wait(Data.Documents.Get(documentId, true)).revisions.Count);
            }
        }

        [Fact]
        public void DocumentWithoutRevisionsHasNoLatestRevision()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                Guid clientId = AddClient(world);
                Guid documentId = Guid.NewGuid();
                world.Wait(Data.Documents.Create(clientId, documentId));
                // Asking for the latest revision of a document that has none fails with
                // NotFoundException rather than returning an empty revision.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Documents.GetRevisionByDocumentId(documentId)));
            }
        }

        [Fact]
        public void DeletedDocumentLeavesItsClientAndIsAnnounced()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                Guid clientId = AddClient(world);
                Guid documentId = Guid.NewGuid();
                world.Wait(Data.Documents.Create(clientId, documentId));
                Assert.Contains(world.Wait(Data.Clients.Get(clientId)).documents, d => d.id == documentId);
                var deleted = new List<Guid>();
                // The handler is attached after the create, so only the delete can be recorded.
                Data.Documents.OnDeleted += id => deleted.Add(id);

                world.Wait(Data.Documents.Delete(clientId, documentId));

                // OnDeleted has fired exactly once, with the document id, by the time Wait
                // returns.
                Assert.Equal(new[] { documentId }, deleted);
                Assert.DoesNotContain(world.Wait(Data.Clients.Get(clientId)).documents, d => d.id == documentId);
                // A read of the deleted document fails with NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Documents.Get(documentId, true)));
            }
        }

        [Fact]
        public void DocumentAvailabilityFollowsWhatIsOnDisk()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // An id the client has never seen is NotAvailable.
                Assert.Equal(DocumentAvailability.NotAvailable, Data.Documents.GetAvailability(Guid.NewGuid()).Value);

                Guid clientId = AddClient(world);
                var preview = Image.Create(new Texture2D(2, 2));
                world.Wait(Data.Images.Post(preview));
                // RunUntil waits until no deferred data remains, so the posted image has been sent
                // before documents refer to it.
                world.RunUntil(() => !RootOf.ServerConnector.HasDeferredData.Value);

                // a revision whose preview image is on disk: available offline once its changes are sent
                Guid shown = Guid.NewGuid();
                world.Wait(Data.Documents.Create(clientId, shown));
                // The availability object is kept and its Value read again later. This shows the
                // value changes in place as the document's state moves on.
                var availability = Data.Documents.GetAvailability(shown);
                // A document that has just been created, with changes not yet sent, reports
                // OfflineChanges.
                Assert.Equal(DocumentAvailability.OfflineChanges, availability.Value);
                world.Wait(Data.Documents.SaveRevision(clientId, shown, new DocumentRevisionInfo(Guid.NewGuid(), DataWorld.AdminId, new RevisionData { Name = "shown", PreviewImageId = preview.id })));
                world.RunUntil(() => !RootOf.ServerConnector.HasDeferredData.Value);
                // Once the revision is sent and its preview image is in the local cache, the same
                // object reports Available.
                Assert.Equal(DocumentAvailability.Available, availability.Value);

                // one that shows an image that was never fetched: only in the cloud
                Guid cloudOnly = Guid.NewGuid();
                world.Wait(Data.Documents.Create(clientId, cloudOnly));
                // The preview id is a new Guid that no image was ever posted or fetched under, so
                // the revision's preview exists only on the server side.
                world.Wait(Data.Documents.SaveRevision(clientId, cloudOnly, new DocumentRevisionInfo(Guid.NewGuid(), DataWorld.AdminId, new RevisionData { Name = "cloud", PreviewImageId = Guid.NewGuid() })));
                world.RunUntil(() => !RootOf.ServerConnector.HasDeferredData.Value);
                // Such a document reports Cloud even after all deferred data is sent.
                Assert.Equal(DocumentAvailability.Cloud, Data.Documents.GetAvailability(cloudOnly).Value);
            }
        }

        #endregion

        #region files and images (J20-J25)

        [Fact]
        public void ServerFileIsFetchedOnceThenKeptOnDisk()
        {
            using (var world = new DataWorld())
            {
                // The file is placed in the server's files folder before login, so the first read
                // finds it there.
                Directory.CreateDirectory(Path.Combine(world.Server.FilesFolder, "bundles"));
                File.WriteAllBytes(Path.Combine(world.Server.FilesFolder, "bundles", "walls.dat"), new byte[] { 1, 2, 3 });
                world.LoginAsAdmin();

                var file = world.Wait(Data.Files.Get("bundles/walls.dat"));
                // The first read brings the bytes from the server, and this read leaves them in
                // the client's disk cache.
                Assert.Equal(new byte[] { 1, 2, 3 }, file.Body);
                world.CloseClient();

                // the next run reads it from the cache, even with the server gone
                world.StopServer();
                using (var again = new DataWorld(world.Folder, startServer: false, port: world.Port))
                {
                    Assert.Equal(new byte[] { 1, 2, 3 }, again.Wait(Data.Files.Get("bundles/walls.dat")).Body);
                    again.CloseClient();
                }
            }
        }

        [Fact]
        public void MissingServerFileIsAskedForAgainAndSameNamesInOtherFoldersStayApart()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // A file that is not yet on the server fails with NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Files.Get("a/x.dat")));
                Directory.CreateDirectory(Path.Combine(world.Server.FilesFolder, "a"));
                Directory.CreateDirectory(Path.Combine(world.Server.FilesFolder, "b"));
                File.WriteAllBytes(Path.Combine(world.Server.FilesFolder, "a", "x.dat"), new byte[] { 1 });
                File.WriteAllBytes(Path.Combine(world.Server.FilesFolder, "b", "x.dat"), new byte[] { 2 });

                // Once the file exists it is fetched, so the earlier not-found answer is not kept.
                Assert.Equal(new byte[] { 1 }, world.Wait(Data.Files.Get("a/x.dat")).Body);
                // Two files with the same name in different folders come back with their own
                // bytes, 1 and 2, so they are stored apart.
                Assert.Equal(new byte[] { 2 }, world.Wait(Data.Files.Get("b/x.dat")).Body);
                world.CloseClient();

                using (var again = new DataWorld(world.Folder, startServer: false, port: world.Port))
                {
                    // The second world reads them in the reverse order, and each still returns its
                    // own bytes.
                    Assert.Equal(new byte[] { 2 }, again.Wait(Data.Files.Get("b/x.dat")).Body);
                    Assert.Equal(new byte[] { 1 }, again.Wait(Data.Files.Get("a/x.dat")).Body);
                    again.CloseClient();
                }
            }
        }

        [Fact]
        public void ImageIsPostedAndReadBackByAnotherClient()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var texture = new Texture2D(3, 2);
                texture.SetPixel(0, 0, Color.red);
                // Apply commits the red pixel to the texture before the image is made from it.
                texture.Apply();
                var image = Image.Create(texture);
                world.Wait(Data.Images.Post(image));
                // A posted image is in the local cache at once, before its upload is finished.
                Assert.True(Data.Images.AvailableInCache(new HashSet<Guid> { image.id }));
                // Deferred data is flushed before closing, so the server holds the image when the
                // next client asks.
                world.RunUntil(() => !RootOf.ServerConnector.HasDeferredData.Value);
                world.CloseClient();

                using (var again = new DataWorld(world.Folder + "-second", startServer: false, port: world.Port))
                {
                    again.LoginAsAdmin();
                    // The "-second" folder has an empty cache, so the image is not there until Get
                    // fetches it.
                    Assert.False(Data.Images.AvailableInCache(new HashSet<Guid> { image.id }));
                    var read = again.Wait(Data.Images.Get(image.id));
                    Assert.Equal(3, read.texture.width);
                    Assert.Equal(2, read.texture.height);
                    // Width, height and the red corner pixel survive the round trip through the
                    // server.
                    Assert.Equal(Color.red, read.texture.GetPixel(0, 0));
                    Assert.True(Data.Images.AvailableInCache(new HashSet<Guid> { image.id }));
                    again.CloseClient();
                }
            }
        }

        [Fact]
        public void EmptyImageIdIsNotFoundAndPrepareSkipsIt()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // An empty image id fails with NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Images.Get(Guid.Empty)));

                var image = Image.Create(new Texture2D(2, 2));
                world.Wait(Data.Images.Post(image));
                // PrepareImages skips an empty id and succeeds for the rest of the set.
                world.Wait(Data.Images.PrepareImages(new HashSet<Guid> { Guid.Empty, image.id }));
                // An id that is unknown to the server makes the whole PrepareImages call fail with
                // NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Images.PrepareImages(new HashSet<Guid> { image.id, Guid.NewGuid() })));
            }
        }

        [Fact]
        public void LocallyCachedImageIsInMemoryOnlyUntilCleared()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var image = Image.Create(new Texture2D(2, 2));
                // CacheLocal keeps the image in memory only. AvailableInCache checks the disk
                // cache, so it is false while Get returns the very same texture object.
                Data.Images.CacheLocal(image);
                Assert.False(Data.Images.AvailableInCache(new HashSet<Guid> { image.id }));
                Assert.Same(image.texture, world.Wait(Data.Images.Get(image.id)).texture);

                var posted = Image.Create(new Texture2D(2, 2));
                world.Wait(Data.Images.Post(posted));
                Data.ClearMemoryCache();
                // Two frames are run, so textures released by ClearMemoryCache over the loop are
                // gone before the check.
                PlayerLoopFrames(2);
                // The == operator is used because Unity reports a destroyed object as equal to
                // null, while the C# reference itself stays non-null.
                Assert.True(posted.texture == null);
                // Clearing the memory cache leaves the posted image in the disk cache.
                Assert.True(Data.Images.AvailableInCache(new HashSet<Guid> { posted.id }));
            }
        }

        #endregion

        #region localization (J26-J28)

        [Fact]
        public void LanguagePacksAndTheirTranslationsAreReadAndEdited()
        {
            using (var world = new DataWorld())
            {
                // The language list and the pack are readable before login, and the pack already
                // has the "OK" key.
                Assert.Equal(new[] { "en" }, world.Wait(Data.Localization.GetAll()));
                var pack = world.Wait(Data.Localization.GetById("en"));
                Assert.True(pack.TryGet("OK", out string ok));
                Assert.Equal("OK", ok);

                world.LoginAsAdmin();
                // Writing a translation needs the login. The new key then reads back from the same
                // pack.
                world.Wait(Data.Localization.SetTranslation("en", "Greeting", "Hello"));
                Assert.True(world.Wait(Data.Localization.GetById("en")).TryGet("Greeting", out string greeting));
                Assert.Equal("Hello", greeting);
                world.Wait(Data.Localization.DeleteTranslation("en", "Greeting"));
                // After the delete, TryGet reports the key as missing.
                Assert.False(world.Wait(Data.Localization.GetById("en")).TryGet("Greeting", out _));
            }
        }

        #endregion

        #region messages (J29-J31)

        [Fact]
        public void MessageIsSentListedReadAndDeleted()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // The admin's message list starts empty.
                Assert.Empty(world.Wait(Data.Messages.GetAll(true)));
                Guid messageId = Guid.NewGuid();
                // The message is sent to the admin's own id, so it lands in the admin's own list.
                world.Wait(Data.Messages.Send(messageId, new[] { DataWorld.AdminId }, "note to self"));

                Assert.Equal(new[] { messageId }, world.Wait(Data.Messages.GetAll(true)));
                var message = world.Wait(Data.Messages.GetById(messageId));
                Assert.Equal("note to self", message.text);
                // The sender id is converted from its serializable form to compare with the
                // admin's Guid.
                Assert.Equal(DataWorld.AdminId, (Guid)message.senderId);

                world.Wait(Data.Messages.Delete(messageId));
                // After the delete, the list is empty for both flag values.
                Assert.Empty(world.Wait(Data.Messages.GetAll(false)));
                Assert.Empty(world.Wait(Data.Messages.GetAll(true)));
            }
        }

        [Fact]
        public void InboxIsKeptForOfflineReading()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                Guid messageId = Guid.NewGuid();
                world.Wait(Data.Messages.Send(messageId, new[] { DataWorld.AdminId }, "read me later"));
                // The list and the message are each read once online, so both are in the client's
                // cache before the server goes away.
                world.Wait(Data.Messages.GetAll(true));
                world.Wait(Data.Messages.GetById(messageId));
                world.CloseClient();
                world.StopServer();

                using (var again = new DataWorld(world.Folder, startServer: false, port: world.Port))
                {
                    // With the server stopped and no login, the list and the text still come from
                    // the reused folder's cache.
                    Assert.Equal(new[] { messageId }, again.Wait(Data.Messages.GetAll(false)));
                    Assert.Equal("read me later", again.Wait(Data.Messages.GetById(messageId)).text);
                    again.CloseClient();
                }
            }
        }

        #endregion

        #region products (J32-J35)

        [Fact]
        public void ProductsAreListedFoundAndEdited()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var all = world.Wait(Data.Products.GetAll());
                // The seeded catalogue holds nine products.
                Assert.Equal(9, all.products.Count);
                Guid counter = all.products.Single(p => p.name == "Reception counter").id;
                Assert.Equal("Reception counter", world.Wait(Data.Products.GetById(counter)).name);
                // An unknown product id fails with NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Products.GetById(Guid.NewGuid())));

                var lamp = new ProductsList.ProductInfo { id = Guid.NewGuid(), name = "Lamp" };
                world.Wait(Data.Products.Add(lamp));
                lamp.name = "Floor lamp";
                world.Wait(Data.Products.Edit(lamp));
                Assert.Equal("Floor lamp", world.Wait(Data.Products.GetById(lamp.id)).name);
                // The add, the rename and the deletion of a seeded product are all sent to the
                // server, which the second client checks from an empty cache.
                world.Wait(Data.Products.Delete(counter));
                world.CloseClient();

                using (var again = new DataWorld(world.Folder + "-second", startServer: false, port: world.Port))
                {
                    again.LoginAsAdmin();
                    var names = again.Wait(Data.Products.GetAll()).products.Select(p => p.name).ToList();
                    Assert.Contains("Floor lamp", names);
                    // The second client sees the renamed product and no longer sees the deleted
                    // one.
                    Assert.DoesNotContain("Reception counter", names);
                    again.CloseClient();
                }
            }
        }

        [Fact]
        public void CustomizedNameAddsTheSizeOfTheUnitsSystem()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var products = world.Wait(Data.Products.GetAll()).products;
                Guid wall = products.Single(p => p.name == "Wall panel 100 cm").id;
                Guid shelf = products.Single(p => p.name == "Display shelf").id;
                var config = new SummaryReportConfig
                {
                    products = new List<SummaryReportConfig.ProductConfig>
                    {
                        new SummaryReportConfig.ProductConfig { productId = wall, name = "Wall", sizeMetric = "100 cm", sizeImperial = "3' 3\"", categoryName = "Walls", showInReport = true, price = 120f },
                    }
                };
                // Only the wall product is in the report config. The shelf is left out so it can
                // show what happens to an unlisted product.
                world.Wait(Data.Products.SetSummaryReportConfig(config));
                Assert.Equal("100 cm", world.Wait(Data.Products.GetSummaryReportConfig()).products.Single().sizeMetric);

                // The customized name is the config name, a space and the size for the unit
                // system. Centimeter and Meter take sizeMetric, giving "Wall 100 cm".
                Assert.Equal("Wall 100 cm", world.Wait(Data.Products.GetCustomizedName(wall, MeasurementUnit.Centimeter)));
                Assert.Equal("Wall 100 cm", world.Wait(Data.Products.GetCustomizedName(wall, MeasurementUnit.Meter)));
                // InchFractional and Feet take sizeImperial instead, giving "Wall 3' 3\"".
                Assert.Equal("Wall 3' 3\"", world.Wait(Data.Products.GetCustomizedName(wall, MeasurementUnit.InchFractional)));
                Assert.Equal("Wall 3' 3\"", world.Wait(Data.Products.GetCustomizedName(wall, MeasurementUnit.Feet)));
                // not in the report config: the catalogue name
                Assert.Equal("Display shelf", world.Wait(Data.Products.GetCustomizedName(shelf, MeasurementUnit.Meter)));
            }
        }

        #endregion

        #region settings (J36-J37)

        [Fact]
        public void PrivateAndSharedSettingsAreSetReadAndDeleted()
        {
            using (var world = new DataWorld())
            {
                // Private settings can be read before login. The localization setting is seeded
                // with a value that mentions LanguagePackNames.
                Assert.Contains("LanguagePackNames", world.Wait(Data.Settings.Get(SettingPrivateKey.LocalizationSettings)));
                // A setting that was never set fails with NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Settings.Get(SettingPrivateKey.Request_Quote_URL)));

                world.LoginAsAdmin();
                world.Wait(Data.Settings.Set(SettingPrivateKey.Request_Quote_URL, "https://quotes.example"));
                world.Wait(Data.Settings.Set(SettingSharedKey.LoggerRecipients, "ops@example"));
                Assert.Equal("https://quotes.example", world.Wait(Data.Settings.Get(SettingPrivateKey.Request_Quote_URL)));
                // The enum-key and string-key forms read the same stored values, private and
                // shared alike.
                Assert.Equal("ops@example", world.Wait(Data.Settings.GetShared("LoggerRecipients")));
                world.CloseClient();

                using (var again = new DataWorld(world.Folder + "-second", startServer: false, port: world.Port))
                {
                    // From a fresh cache and before login, the private value still comes back from
                    // the server by its string key.
                    Assert.Equal("https://quotes.example", again.Wait(Data.Settings.GetPrivate("Request_Quote_URL")));
                    again.LoginAsAdmin();
                    Assert.Equal("ops@example", again.Wait(Data.Settings.Get(SettingSharedKey.LoggerRecipients)));
                    again.Wait(Data.Settings.Delete(SettingPrivateKey.Request_Quote_URL));
                    again.Wait(Data.Settings.DeleteShared("LoggerRecipients"));
                    // After the deletes, both keys fail with NotFoundException again.
                    Assert.IsType<NotFoundException>(again.WaitFail(Data.Settings.Get(SettingPrivateKey.Request_Quote_URL)));
                    Assert.IsType<NotFoundException>(again.WaitFail(Data.Settings.Get(SettingSharedKey.LoggerRecipients)));
                    again.CloseClient();
                }
            }
        }

        [Fact]
        public void OfflineTheSettingsComeFromTheDiskCache()
        {
            using (var world = new DataWorld())
            {
                // The value read online is kept in the disk cache of world.Folder.
                string online = world.Wait(Data.Settings.Get(SettingPrivateKey.LocalizationSettings));
                world.CloseClient();
                world.StopServer();

                using (var again = new DataWorld(world.Folder, startServer: false, port: world.Port))
                {
                    Assert.Equal(online, again.Wait(Data.Settings.Get(SettingPrivateKey.LocalizationSettings)));
                    // what was never cached can't be had offline
                    Assert.IsType<DisconnectException>(again.WaitFail(Data.Settings.GetAllShared()));
                    again.CloseClient();
                }
            }
        }

        #endregion

        #region users (J38-J44)

        [Fact]
        public void UserIsAddedListedAndJoinsTheTeamHeld()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // The admin is the only user at first.
                Assert.Single(world.Wait(Data.Users.GetList()).users);
                // The admin team is read before the add, and the add is then expected to raise
                // OnChanged for it.
                world.Wait(Data.Teams.Get(DataWorld.AdminTeamId));
                var created = new List<UserInfo>();
                var teamChanges = new List<TeamInfo>();
                Data.Users.OnCreated += created.Add;
                Data.Teams.OnChanged += teamChanges.Add;

                var kit = NewUserKit(DataWorld.AdminTeamId, "Bob");
                world.Wait(Data.Users.Add(kit, true));

                // Adding raises OnCreated once, with the new display name.
                Assert.Equal("Bob", created.Single().displayName);
                // The team's last change notification already lists the new user as a teammate.
                Assert.Contains(teamChanges.Last().teammates, m => m.userId == kit.id);
                Assert.Contains(world.Wait(Data.Users.GetList()).users, u => u.id == kit.id && u.eMail == kit.eMail);
                // Both flag values of GetList give the new user. The flagged list counts two: the
                // admin and the new user.
                Assert.Equal(2, world.Wait(Data.Users.GetList(true)).users.Count);
                Assert.Equal("Bob", world.Wait(Data.Users.Get(kit.id, true, true)).displayName);
                // The new user is placed in the team named in the creation kit.
                Assert.Equal(DataWorld.AdminTeamId, (Guid)world.Wait(Data.Users.Get(kit.id, false, true)).teamId);
            }
        }

        [Fact]
        public void PasswordResetMailGoesToTheOutbox()
        {
            using (var world = new DataWorld())
            {
                // A password reset works without login and drops a mail folder into the server's
                // outbox.
                world.Wait(Data.Users.ResetPassword(new ResetPasswordMail { userEMail = DataWorld.AdminEMail, sender = "IxvoNo", subject = "New password", bodyTextBefore = "Yours:", bodyTextAfter = "Bye" }));
                Assert.Contains(OutboxMails(world), m => m.Contains("ResetPassword"));
                // An unknown e-mail fails with NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Users.ResetPassword(new ResetPasswordMail { userEMail = "nobody@example" })));
            }
        }

        [Fact]
        public void UserIsEditedAndEachChangeAnnounced()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var kit = NewUserKit(DataWorld.AdminTeamId, "Carol");
                world.Wait(Data.Users.Add(kit, true));
                var changes = new List<UserInfo>();
                Data.Users.OnChanged += changes.Add;

                world.Wait(Data.Users.Edit(new UserEditingKit { id = kit.id, displayName = "Caroline", eMail = kit.eMail, avatarId = Guid.Empty }, true));
                world.Wait(Data.Users.SetAccessLevel(kit.id, AccessLevel.TeamAdmin));
                world.Wait(Data.Users.SetLock(kit.id, true));
                world.Wait(Data.Users.SetLanguage(kit.id, Language.German));
                world.Wait(Data.Users.SetPassword(kit.id, "another"));
                Guid avatarId = Guid.NewGuid();
                world.Wait(Data.Users.SetAvatar(kit.id, avatarId));
                // Announcements can arrive after the Wait calls return, so frames are run until at
                // least five have come in before the last one is inspected.
                world.RunUntil(() => changes.Count >= 5);
                Assert.Equal(avatarId, (Guid)changes.Last().avatarId);

                // The last announcement carries both the avatar set last and the earlier
                // display-name change.
                Assert.Equal("Caroline", changes.Last().displayName);
                var read = world.Wait(Data.Users.Get(kit.id, true, true));
                Assert.Equal(avatarId, (Guid)read.avatarId);
                Assert.Equal("Caroline", read.displayName);
                Assert.Equal(AccessLevel.TeamAdmin, read.accessLevel);
                // The locked flag reads back as isBlocked.
                Assert.True(read.isBlocked);
                Assert.Equal(Language.German, read.language);
            }
        }

        [Fact]
        public void DeletedUserLeavesTheListAndItsTeam()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var kit = NewUserKit(DataWorld.AdminTeamId, "Dave");
                world.Wait(Data.Users.Add(kit, true));
                // The user list and the team are read before the delete, so cached copies exist
                // that the delete has to update.
                world.Wait(Data.Users.GetList());
                world.Wait(Data.Teams.Get(DataWorld.AdminTeamId));
                var deleted = new List<GuidSerializable>();
                Data.Users.OnDeleted += deleted.Add;

                world.Wait(Data.Users.Delete(kit.id));

                // OnDeleted fires once, with the deleted user's id.
                Assert.Equal(kit.id, deleted.Single());
                Assert.DoesNotContain(world.Wait(Data.Users.GetList()).users, u => u.id == kit.id);
                Assert.DoesNotContain(world.Wait(Data.Teams.Get(DataWorld.AdminTeamId)).teammates, m => m.userId == kit.id);
                // The user is gone from the team both with and without the true flag, so the
                // cached team has been updated as well as the server's.
                Assert.DoesNotContain(world.Wait(Data.Teams.Get(DataWorld.AdminTeamId, true)).teammates, m => m.userId == kit.id);
            }
        }

        [Fact]
        public void UserMetaDataIsSetReadAndDeleted()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // A metadata key that was never set fails with NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Users.GetMetaData(DataWorld.AdminId, UserMetaDataKey.CustomerID)));
                world.Wait(Data.Users.SetMetaData(DataWorld.AdminId, UserMetaDataKey.CustomerID, "C-42"));
                Assert.Equal("C-42", world.Wait(Data.Users.GetMetaData(DataWorld.AdminId, UserMetaDataKey.CustomerID)));
                world.CloseClient();

                using (var again = new DataWorld(world.Folder + "-second", startServer: false, port: world.Port))
                {
                    again.LoginAsAdmin();
                    // From an empty cache, the whole metadata set comes back from the server,
                    // holding the key under its name "CustomerID".
                    Assert.True(again.Wait(Data.Users.GetMetaDataAll(DataWorld.AdminId)).TryGet("CustomerID", out string value));
                    Assert.Equal("C-42", value);
                    again.Wait(Data.Users.DeleteMetaData(DataWorld.AdminId, UserMetaDataKey.CustomerID));
                    // After the delete, the single-key read fails with NotFoundException again.
                    Assert.IsType<NotFoundException>(again.WaitFail(Data.Users.GetMetaData(DataWorld.AdminId, UserMetaDataKey.CustomerID)));
                    again.CloseClient();
                }
            }
        }

        #endregion

        #region teams (J45)

        [Fact]
        public void TeamIsAddedAndReadBack()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var created = new List<TeamInfo>();
                Data.Teams.OnCreated += created.Add;
                var kit = NewTeamKit("Sales");
                world.Wait(Data.Teams.Add(kit));

                // OnCreated fires once, with the new team.
                Assert.Equal("Sales", created.Single().name);
                Assert.Contains(world.Wait(Data.Teams.GetList()).teams, t => t.id == kit.id && t.name == "Sales");
                Assert.Contains(world.Wait(Data.Teams.GetList(true)).teams, t => t.id == kit.id && t.name == "Sales");
                var read = world.Wait(Data.Teams.Get(kit.id, true));
                Assert.Equal("Sales", read.name);
                // The team's parentId is the owner given in the kit, which is the admin.
                Assert.Equal(DataWorld.AdminId, (Guid)read.parentId);
                // A new team starts with no teammates.
                Assert.Empty(read.teammates);
            }
        }

        [Fact]
        public void TeamIsEditedAndDeleted()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var kit = NewTeamKit("Marketing");
                world.Wait(Data.Teams.Add(kit));
                var changes = new List<TeamInfo>();
                var deleted = new List<GuidSerializable>();
                Data.Teams.OnChanged += changes.Add;
                Data.Teams.OnDeleted += deleted.Add;

                world.Wait(Data.Teams.Edit(new TeamEditingKit { id = kit.id, logoId = Guid.Empty, name = "Brand", showDocuments = true }));
                // The edit raises OnChanged exactly once, with the new name.
                Assert.Equal("Brand", changes.Single().name);
                Assert.Equal("Brand", world.Wait(Data.Teams.Get(kit.id, true)).name);
                // Both the forced single read and the list show the new name.
                Assert.Contains(world.Wait(Data.Teams.GetList()).teams, t => t.id == kit.id && t.name == "Brand");

                world.Wait(Data.Teams.Delete(kit.id));
                // The delete raises OnDeleted once, and a later read of the team fails with
                // NotFoundException.
                Assert.Equal(kit.id, deleted.Single());
                Assert.DoesNotContain(world.Wait(Data.Teams.GetList()).teams, t => t.id == kit.id);
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Teams.Get(kit.id)));
            }
        }

        [Fact]
        public void TeamWithMembersIsNotDeleted()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // The admin team still holds the admin, and the delete is expected to fail. Only
                // the failure is awaited; its exception type is not checked.
                world.WaitFail(Data.Teams.Delete(DataWorld.AdminTeamId));
                // A forced read still finds the team with its name unchanged.
                Assert.Equal("IxvoNo", world.Wait(Data.Teams.Get(DataWorld.AdminTeamId, true)).name);
            }
        }

        [Fact]
        public void ClientIsAddedToATeam()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // The team is read before the change, matching the setup of the user tests where
                // OnChanged is expected.
                world.Wait(Data.Teams.Get(DataWorld.AdminTeamId));
                Guid clientId = AddClient(world);
                var changes = new List<TeamInfo>();
                Data.Teams.OnChanged += changes.Add;

                world.Wait(Data.Teams.AddClient(DataWorld.AdminTeamId, clientId, false));

                // One OnChanged announcement carries the new client id in the team's client ids.
                Assert.Contains(clientId, changes.Single().clientIds.Select(c => (Guid)c));
                Assert.Contains(clientId, world.Wait(Data.Teams.Get(DataWorld.AdminTeamId, true)).clientIds.Select(c => (Guid)c));
            }
        }

        [Fact]
        public void UserIsRemovedFromATeam()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var team = NewTeamKit("Support");
                world.Wait(Data.Teams.Add(team));
                var user = NewUserKit(team.id, "Erin");
                world.Wait(Data.Users.Add(user, true));
                // Created with the new team's id, the user is at once that team's only teammate.
                Assert.Contains(world.Wait(Data.Teams.Get(team.id)).teammates, m => m.userId == user.id);

                world.Wait(Data.Teams.RemoveUser(team.id, user.id));

                Assert.Empty(world.Wait(Data.Teams.Get(team.id)).teammates);
                // After the removal the team has no teammates, with and without the true flag.
                Assert.Empty(world.Wait(Data.Teams.Get(team.id, true)).teammates);
            }
        }

        [Fact]
        public void MergedTeamTakesTheDonorsMembersAndClients()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var main = NewTeamKit("Main");
                var donor = NewTeamKit("Donor");
                world.Wait(Data.Teams.Add(main));
                world.Wait(Data.Teams.Add(donor));
                var member = NewUserKit(donor.id, "Frank");
                world.Wait(Data.Users.Add(member, true));
                Guid clientId = AddClient(world);
                // The client belongs to the donor before the merge, so the merge has members and
                // clients to move.
                world.Wait(Data.Teams.AddClient(donor.id, clientId, true));

                // The first id is the team that stays, and the second is the donor that is merged
                // into it.
                world.Wait(Data.Teams.MergeTeams(main.id, donor.id));

                var merged = world.Wait(Data.Teams.Get(main.id, true));
                Assert.Contains(merged.teammates, m => m.userId == member.id);
                Assert.Contains(clientId, merged.clientIds.Select(c => (Guid)c));
                // The donor team no longer exists afterwards, so a forced read of it fails with
                // NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Teams.Get(donor.id, true)));
                // The moved member's own record now points at the remaining team.
                Assert.Equal((Guid)main.id, (Guid)world.Wait(Data.Users.Get(member.id, false, true)).teamId);
            }
        }

        [Fact]
        public void TeamMetaDataIsSetAndReadBack()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // Team metadata that was never set fails with NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Data.Teams.GetMetaData(DataWorld.AdminTeamId, TeamMetaDataKey.SummaryReportSettings)));
                world.Wait(Data.Teams.SetMetaData(DataWorld.AdminTeamId, TeamMetaDataKey.SummaryReportSettings, "{\"ShowTitlePage\":true}"));
                Assert.Equal("{\"ShowTitlePage\":true}", world.Wait(Data.Teams.GetMetaData(DataWorld.AdminTeamId, TeamMetaDataKey.SummaryReportSettings)));
                world.CloseClient();

                using (var again = new DataWorld(world.Folder + "-second", startServer: false, port: world.Port))
                {
                    again.LoginAsAdmin();
                    // A second client with an empty cache reads the same JSON string back from the
                    // server.
                    Assert.Equal("{\"ShowTitlePage\":true}", again.Wait(Data.Teams.GetMetaData(DataWorld.AdminTeamId, TeamMetaDataKey.SummaryReportSettings)));
                    again.CloseClient();
                }
            }
        }

        #endregion

        #region mail (J46)

        [Fact]
        public void SystemLogScreenshotAndSummaryReportMailsReachTheOutbox()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // The attachment body is two arbitrary bytes; only the mail's arrival in the
                // outbox is checked.
                var log = new SystemLogMail(SystemLogMail.LogTypes.UserReport, "Admin", DataWorld.AdminEMail, "bug", "ops@example", "it broke",
                    new[] { FileWrapper.FromFileName("log.txt", new byte[] { 65, 66 }) });
                world.Wait(Data.MailSender.SendSystemLog(log));
                world.Wait(Data.MailSender.SendScreenshot(new ScreenshotMail { sender = "Admin", subject = "shot", bodyText = "see", documentName = "Stand", image = new Texture2D(2, 2), imageFormat = ImageFormat.png }));
                world.Wait(Data.MailSender.SendSummaryReport(new SummaryReportMail
                {
                    sender = "Admin", subject = "report", bodyText = "attached", documentName = "Stand", teamLogo = new Texture2D(2, 2),
                    pricesFormat = "{0:0.00}", weightsFormat = "{0} kg", images = new[] { new Texture2D(2, 2) }, imageFormat = ImageFormat.png,
                    products = new SummaryReportMail.ProductInfo[0], localization = SummaryReportMail.Localization.Default
                }));

                // Each mail type leaves a folder in the outbox, found by its name containing the
                // type.
                var mails = OutboxMails(world);
                Assert.Contains(mails, m => m.Contains("SystemLog"));
                Assert.Contains(mails, m => m.Contains("Screenshot"));
                Assert.Contains(mails, m => m.Contains("SummaryReport"));
            }
        }

        #endregion

        #region offline

        [Fact]
        public void OfflineReadsFallBackToTheDiskCacheOnDisconnect()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // Each read online (products, team, team list, user, categories) fills the disk
                // cache that the offline world reads next.
                var products = world.Wait(Data.Products.GetAll());
                var team = world.Wait(Data.Teams.Get(DataWorld.AdminTeamId));
                world.Wait(Data.Teams.GetList());
                world.Wait(Data.Users.Get(DataWorld.AdminId));
                world.Wait(Data.Categories.GetGlobal());
                world.CloseClient();
                world.StopServer();

                using (var again = new DataWorld(world.Folder, startServer: false, port: world.Port))
                {
                    Assert.Equal(products.products.Select(p => p.name), again.Wait(Data.Products.GetAll()).products.Select(p => p.name));
                    Assert.Equal(team.name, again.Wait(Data.Teams.Get(DataWorld.AdminTeamId)).name);
                    // The cached team list holds the single admin team.
                    Assert.Single(again.Wait(Data.Teams.GetList()).teams);
                    Assert.Equal(DataWorld.AdminEMail, again.Wait(Data.Users.Get(DataWorld.AdminId)).eMail);
                    Assert.Equal(3, again.Wait(Data.Categories.GetGlobal()).categories.Count);
                    // a forced update wants the server
                    Assert.IsType<DisconnectException>(again.WaitFail(Data.Teams.Get(DataWorld.AdminTeamId, true)));
                    again.CloseClient();
                }
            }
        }

        #endregion

        /// <summary>
        /// Adds a client and reads it back once with the true flag before returning its id, so
        /// callers can use the client at once.
        /// </summary>
        private static Guid AddClient(DataWorld world)
        {
            var kit = new ClientCreationKit { id = Guid.NewGuid(), name = "Client", contactName = "", contactInfo = "", logoId = Guid.Empty };
            world.Wait(Data.Clients.Add(kit));
            world.Wait(Data.Clients.Get(kit.id, true));
            return kit.id;
        }

        /// <summary>
        /// Builds a user kit for the given team. The e-mail is the lower-cased name plus a fixed
        /// domain, so different names in one test give different e-mails.
        /// </summary>
        private static UserCreationKit NewUserKit(Guid teamId, string name) => new UserCreationKit
        {
            id = Guid.NewGuid(), teamId = teamId, displayName = name, eMail = name.ToLowerInvariant() + "@example.com", password = "secret",
            language = Language.English, avatarId = Guid.Empty
        };

        /// <summary>
        /// Every team kit has the admin as owner, which later reads back as the team's parentId.
        /// </summary>
        private static TeamCreationKit NewTeamKit(string name) => new TeamCreationKit
        {
            id = Guid.NewGuid(), name = name, logoId = Guid.Empty, ownerId = DataWorld.AdminId, showDocuments = true
        };

        /// <summary>
        /// Returns the names of the outbox's subfolders, or an empty list when the outbox folder
        /// does not exist yet, so Assert.Contains fails instead of throwing.
        /// </summary>
        private static List<string> OutboxMails(DataWorld world) =>
            Directory.Exists(world.Server.OutboxFolder) ? Directory.GetDirectories(world.Server.OutboxFolder).Select(Path.GetFileName).ToList() : new List<string>();

        private static void PlayerLoopFrames(int count) => PlayerLoop.RunFrames(count);
    }
}
