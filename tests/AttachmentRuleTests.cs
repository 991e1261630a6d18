/*
 * Tests the rules that the attachment services keep beyond the plain flow. Each test makes fresh
 * users through the shared fixture, inserts parents and owner-group permissions straight into the
 * database with the helpers of AttachmentServiceTests, then calls the service through
 * AttachmentClient. Refused or failed calls come back as responses whose Message the tests compare
 * word for word, so the exact texts are part of what is pinned down. The one exception is the
 * missing database identifier header, which surfaces as a thrown FaultException.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Xunit;
using static Jalbeno.Tests.AttachmentServiceTests;

namespace Jalbeno.Tests
{
    /// <summary>
    /// The rules the attachment services share: permissions, unknown ids, byte ranges, the database identifier,
    /// thumbnails; and the person attachments' own read rules and merge.
    /// </summary>
    [Collection("Host")]
    public class AttachmentRuleTests
    {
        /// <summary>
        /// Shared by every class in the Host collection, whose tests xUnit runs one at a time; rows
        /// stay in the same database, so each test makes its own users and groups instead of
        /// reusing ids.
        /// </summary>
        private readonly HostFixture m_host;

        public AttachmentRuleTests(HostFixture host)
        {
            m_host = host;
        }

        /// <summary>
        /// Saves a blank bitmap of the given size as PNG and returns all its bytes through ToArray,
        /// which ignores the stream's position; the thumbnail tests rely on knowing these pixel
        /// sizes.
        /// </summary>
        public static byte[] Png(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Passes the id under the name client.A followed by Id, together with Size and Portrait,
        /// then decodes the returned Stream with Image.FromStream so that the test can check its
        /// Size.
        /// </summary>
        public static Image Thumbnail<T>(AttachmentClient<T> client, string operation, int attachmentId, int size, bool portrait)
        {
            var response = client.Ok(operation, (client.A + "Id", attachmentId), ("Size", size), ("Portrait", portrait));
            return Image.FromStream((Stream)AttachmentClient<T>.Get(response, "Stream"));
        }

        /// <summary>
        /// Whether the content of the resource object link's attachment lies in the category's folder.
        /// </summary>
        public static bool IsStored(HostFixture host, string category, int resourceObjectAttachmentId)
        {
            // Looks up the attachment behind the link, then expects a file named after that
            // attachment id; for example, link 12 on attachment 40 in category ScoreAttachments
            // means App_Data/Attachments/ScoreAttachments/40 under the web directory.
            var attachmentId = host.Db.Scalar<int>("SELECT attachmentid FROM ts_dataresourceobjectattachment WHERE resourceobjectattachmentid = @p0", resourceObjectAttachmentId);
            return File.Exists(Path.Combine(host.WebDir, "App_Data", "Attachments", category, attachmentId.ToString()));
        }

        /// <summary>
        /// Each call creates a new user, so the client starts with no rights until the test grants
        /// them through owner groups or ts_datapermission rows; userId is handed out for those
        /// inserts.
        /// </summary>
        private AttachmentClient<T> Client<T>(string kind, out int userId)
        {
            var user = m_host.CreateUser();
            userId = user.UserId;
            return new AttachmentClient<T>(m_host, kind, user.Token);
        }

        /// <summary>
        /// Reads the Message member of any response through AttachmentClient&lt;object&gt;.Get,
        /// which is where the services put their error texts.
        /// </summary>
        private static string Message(object response) => (string)AttachmentClient<object>.Get(response, "Message");

        [Fact]
        public void WritesNeedTheWritePermission()
        {
            var writer = Client<IResourceAttachmentService>("Resource", out var writerId);
            var reader = Client<IResourceAttachmentService>("Resource", out var readerId);
            var stranger = Client<IResourceAttachmentService>("Resource", out _);
            var ownerGroupId = NewOwnerGroup(m_host, writerId, 7);
            m_host.Db.Insert("ts_datapermission", new { userid = readerId, ownergroupid = ownerGroupId, permissionarea = 7, haswritepermission = 1 });
            var resourceId = NewRow(m_host, "ts_dataresource", new { ownerid = ownerGroupId });
            var attachment = writer.Add(resourceId, "a.txt", new byte[] { 1, 2 });

            Assert.Single(reader.List(resourceId));
            Assert.Equal(new byte[] { 1, 2 }, reader.Data(writer.Id(attachment)));
            // A refused add reports only AddAttachment Failed, while the refused update and delete
            // below report Permission denied.
            var refused = reader.Call("AddResourceAttachment", ("ResourceId", resourceId), ("FileName", "b.txt"), ("Stream", new MemoryStream(new byte[1])));
            Assert.Equal("AddAttachment Failed", Message(refused));
            Assert.Equal("Permission denied", Message(reader.Call("UpdateResourceAttachment", ("ResourceAttachment", attachment))));
            Assert.Equal("Permission denied", Message(reader.Call("DeleteResourceAttachments", ("ResourceId", resourceId))));
            Assert.Equal("Permission denied", Message(stranger.Call("GetResourceAttachment", ("ResourceAttachmentId", writer.Id(attachment)))));
            // The writer still reads the original two bytes, so none of the refused calls changed
            // the content.
            Assert.Equal(new byte[] { 1, 2 }, writer.Data(writer.Id(attachment)));
        }

        [Fact]
        public void UnknownIdsUsersAndRangesFail()
        {
            var client = Client<IStageAttachmentService>("Stage", out var userId);
            // An unknown id, whether of an attachment or of a parent, is named in the Message; the
            // parent check applies to the list call and to the Has call alike.
            Assert.Equal("Attachment -1 not found.", Message(client.Call("GetStageAttachment", ("StageAttachmentId", -1))));
            Assert.Equal("Attachment parent -1 not found.", Message(client.Call("GetStageAttachments", ("StageId", -1))));
            Assert.Equal("Attachment parent -1 not found.", Message(client.Call("HasStageAttachments", ("StageId", -1))));

            var id = client.Id(client.Add(NewRow(m_host, "ts_datalocation"), "a.txt", new byte[10]));
            // A range ending at 10 on an attachment of 10 bytes is refused, so RangeTo must lie
            // below the length; the message gives both ends and the size.
            Assert.Equal("Invalid range 5-10 of an attachment of 10 bytes.",
                Message(client.Call("GetStageAttachmentData", ("StageAttachmentId", id), ("RangeFrom", (long?)5), ("RangeTo", (long?)10))));

            // Deleting the user's row while the client still holds its token makes the next call
            // fail with Unknown User., so the user behind the token is looked up on each call.
            m_host.Db.Execute("DELETE FROM ts_datauser WHERE userid = @p0", userId);
            Assert.Equal("Unknown User.", Message(client.Call("GetStageAttachment", ("StageAttachmentId", id))));
        }

        [Fact]
        public void CallsWithoutTheDatabaseIdentifierAreRefused()
        {
            // This call goes through m_host.Call instead of AttachmentClient and, as the expected
            // fault shows, carries no JalbenoDatabaseIdentifier header; the service answers with a
            // thrown fault instead of a response Message.
            var fault = Assert.Throws<FaultException>(() => m_host.Call<IActivityAttachmentService, bool>("ActivityAttachmentService.svc", m_host.CreateUser().Token,
                s => s.HasActivityAttachments(new Jalbeno.WCF.AttachmentService.Contracts.MessageContracts.HasActivityAttachmentsRequest()).Success));
            Assert.Equal("No JalbenoDatabaseIdentifier header", fault.Message);
        }

        [Fact]
        public void ThumbnailsHaveTheSizeAskedForAndAreCached()
        {
            var client = Client<IResourceAttachmentService>("Resource", out var userId);
            var resourceId = NewRow(m_host, "ts_dataresource", new { ownerid = NewOwnerGroup(m_host, userId, 7) });
            var id = client.Id(client.Add(resourceId, "image.png", Png(200, 100)));

            // A 200×100 image asked for at 50 in landscape comes back 50×25: the width becomes 50
            // and the height shrinks by the same factor, 100×50/200.
            var landscape = Thumbnail(client, "GetResourceAttachmentThumbnailData", id, 50, false);
            Assert.Equal(new Size(50, 25), landscape.Size);
            // In portrait the size applies to the height: 40 high means 80 wide for the same 2:1
            // image.
            Assert.Equal(new Size(80, 40), Thumbnail(client, "GetResourceAttachmentThumbnailData", id, 40, true).Size);
            var odd = client.Id(client.Add(resourceId, "odd.png", Png(300, 299)));
            // 300×299 at 200 gives 200×199, since 299×200/300 is 199.33; the nearly square ratio
            // still keeps the scaled side exact to the pixel.
            Assert.Equal(new Size(200, 199), Thumbnail(client, "GetResourceAttachmentThumbnailData", odd, 200, false).Size);
            var attachmentId = m_host.Db.Scalar<int>("SELECT attachmentid FROM ts_dataresourceattachment WHERE resourceattachmentid = @p0", id);
            // The cache file is named by attachment id, size and orientation in the category's
            // Thumbnails folder; for example, attachment 40 at 50 in landscape is
            // Thumbnails/40_50_landscape.png.
            var cached = Path.Combine(m_host.WebDir, "App_Data", "Attachments", "Resource", "Thumbnails", attachmentId + "_50_landscape.png");
            Assert.True(File.Exists(cached));

            // Served from the cache, and made anew once the content changed.
            using (var image = new Bitmap(7, 3))
            {
                // Overwriting the cache file with a 7×3 image shows whether the next call reads
                // the cache instead of scaling the content again.
                image.Save(cached, ImageFormat.Png);
            }

            Assert.Equal(new Size(7, 3), Thumbnail(client, "GetResourceAttachmentThumbnailData", id, 50, false).Size);
            // New content must not reuse the planted entry: the new 100×100 image gives 50×50, not
            // 7×3.
            client.Ok("UpdateResourceAttachmentData", ("ResourceAttachmentId", id), ("FileName", "new.png"), ("Stream", new MemoryStream(Png(100, 100))));
            Assert.Equal(new Size(50, 50), Thumbnail(client, "GetResourceAttachmentThumbnailData", id, 50, false).Size);
        }

        [Fact]
        public void PrivatePersonAttachmentsAreReadOnlyByTheirOwnerGroup()
        {
            var writer = Client<IPersonAttachmentService>("Person", out var writerId);
            var reader = Client<IPersonAttachmentService>("Person", out var readerId);
            // Both users own a group in area 5, but different ones, so the reader has no right on
            // the writer's group and sees a link only through its PublicPermission.
            var ownerGroupId = NewOwnerGroup(m_host, writerId, 5);
            NewOwnerGroup(m_host, readerId, 5);
            var personId = NewRow(m_host, "ts_dataperson", new { besitzergruppeid = ownerGroupId });
            var hidden = writer.Add(personId, "private.txt", new byte[1], ("OwnerId", ownerGroupId));
            var shown = writer.Add(personId, "public.txt", new byte[1], ("OwnerId", ownerGroupId));
            // Set changes only the local contract object; PublicReadOnly takes effect once the
            // update call sends that object back.
            AttachmentClient<object>.Set(shown, "PublicPermission", PublicPermission.PublicReadOnly);
            writer.Ok("UpdatePersonAttachment", ("PersonAttachment", shown));

            Assert.Equal(2, writer.List(personId).Length);
            Assert.Equal(new[] { writer.Id(shown) }, reader.List(personId).Select(reader.Id));
            Assert.Equal("Permission denied", Message(reader.Call("GetPersonAttachment", ("PersonAttachmentId", writer.Id(hidden)))));
            reader.Ok("GetPersonAttachment", ("PersonAttachmentId", writer.Id(shown)));
            // Public read access does not extend to deleting; StartsWith allows further text after
            // Permission denied.
            Assert.StartsWith("Permission denied", Message(reader.Call("DeletePersonAttachment", ("PersonAttachmentId", writer.Id(shown)))));
        }

        [Fact]
        public void ProductionAttachmentsAreListedToReadersOfTheirOwnerGroup()
        {
            var writer = Client<IProductionAttachmentService>("Production", out var writerId);
            var reader = Client<IProductionAttachmentService>("Production", out var readerId);
            var stranger = Client<IProductionAttachmentService>("Production", out _);
            // groupA has the writer's own right and a read-and-write row for the reader, while
            // groupB has only the writer's; so the reader sees only the link under groupA.
            int groupA = NewOwnerGroup(m_host, writerId, 6), groupB = NewOwnerGroup(m_host, writerId, 6);
            m_host.Db.Insert("ts_datapermission", new { userid = readerId, ownergroupid = groupA, permissionarea = 6, haswritepermission = 1 });
            var productionId = NewRow(m_host, "ts_dataproduction", new { ownergroupid = groupA });
            var ofA = writer.Id(writer.Add(productionId, "a.txt", new byte[1], ("OwnerId", groupA)));
            writer.Add(productionId, "b.txt", new byte[1], ("OwnerId", groupB));

            Assert.Equal(2, writer.List(productionId).Length);
            Assert.Equal(new[] { ofA }, reader.List(productionId).Select(reader.Id));
            // The stranger gets an empty list, yet Has still reports true, so Has counts links
            // regardless of the caller's rights.
            Assert.Empty(stranger.List(productionId));
            Assert.True(stranger.Has(productionId));
            // An empty array of ids gives an empty array of links, not an error.
            Assert.Empty((object[])AttachmentClient<object>.Get(writer.Ok("GetProductionsAttachments", ("ProductionIds", new int[0])), "ProductionAttachments"));
        }

        [Fact]
        public void MovingALinkNeedsTheWriteRightUnderItsOwnerGroupAndTheNewOne()
        {
            var owner = Client<IPersonAttachmentService>("Person", out var ownerId);
            var other = Client<IPersonAttachmentService>("Person", out var otherId);
            int groupA = NewOwnerGroup(m_host, ownerId, 5), groupB = NewOwnerGroup(m_host, otherId, 5);
            var attachment = owner.Add(NewRow(m_host, "ts_dataperson"), "private.txt", new byte[1], ("OwnerId", groupA));

            // Moving the link from groupA to groupB is refused for both users: other may write B
            // but not A, and owner may write A but not B, until owner gets right 2 on B as well.
            AttachmentClient<object>.Set(attachment, "OwnerId", groupB);
            Assert.Equal("Permission denied", Message(other.Call("UpdatePersonAttachment", ("PersonAttachment", attachment))));
            Assert.StartsWith("Permission denied", Message(owner.Call("UpdatePersonAttachment", ("PersonAttachment", attachment))));
            m_host.Db.Insert("ts_datapermission", new { userid = ownerId, ownergroupid = groupB, permissionarea = 5, haswritepermission = 2 });
            owner.Ok("UpdatePersonAttachment", ("PersonAttachment", attachment));
            // After the move, other, whose group is now the link's owner, can read it.
            other.Ok("GetPersonAttachment", ("PersonAttachmentId", owner.Id(attachment)));
        }

        [Fact]
        public void MergingPersonsMovesTheAttachments()
        {
            var client = Client<IPersonAttachmentService>("Person", out var userId);
            var ownerGroupId = NewOwnerGroup(m_host, userId, 5);
            int mergedId = NewRow(m_host, "ts_dataperson"), keptId = NewRow(m_host, "ts_dataperson");
            var moved = client.Add(mergedId, "a.txt", new byte[1], ("OwnerId", ownerGroupId));

            // The links move from NotMergedPersonId to PersonId, leaving the merged person with
            // none.
            client.Ok("MergePersons", ("NotMergedPersonId", mergedId), ("PersonId", keptId));
            Assert.Empty(client.List(mergedId));
            Assert.Equal(new[] { client.Id(moved) }, client.List(keptId).Select(client.Id));
            // The same id on both sides is refused, and the id is quoted in the message.
            Assert.Equal($"PersonIds is identical '{keptId}'", Message(client.Call("MergePersons", ("NotMergedPersonId", keptId), ("PersonId", keptId))));

            // Only a user who may write the links under their owner group moves them.
            var stranger = Client<IPersonAttachmentService>("Person", out _);
            Assert.Equal("Permission denied", Message(stranger.Call("MergePersons", ("NotMergedPersonId", keptId), ("PersonId", mergedId))));
            // The refused merge leaves the one link where it was.
            Assert.Single(client.List(keptId));
        }
    }
}
