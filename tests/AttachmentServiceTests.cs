/*
 * Checks each attachment service in turn through AttachmentClient.RunFlow, each against a parent
 * row whose foreign keys and owner-group rows show the path along which that service looks for
 * rights: directly on the parent, through a parent above it (travel, role, resource, cost center)
 * or through a cash fund's owning user. Some tests add checks of their own. NewRow and
 * NewOwnerGroup are static so that AttachmentRuleTests can build its data the same way.
 */
using System.Linq;
using Jalbeno.WCF.AttachmentService.Contracts.DataContracts;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Xunit;

namespace Jalbeno.Tests
{
    /// <summary>
    /// Each attachment service through the Host and a WCF client: a signed-in user with the rights the service
    /// asks for adds, lists, reads, updates, replaces and deletes attachments of a parent the test inserted.
    /// </summary>
    [Collection("Host")]
    public class AttachmentServiceTests
    {
        private readonly HostFixture m_host;

        public AttachmentServiceTests(HostFixture host)
        {
            m_host = host;
        }

        /// <summary>
        /// A new row of the table with its defaults and the given values; returns its key.
        /// </summary>
        public static int NewRow(HostFixture host, string table, object values = null) =>
            values == null ? host.Db.Scalar<int>($"INSERT INTO {table} DEFAULT VALUES RETURNING *")
                : host.Db.Insert(table, values);

        /// <summary>
        /// A new owner group on whose data of the area the user gets the right (2 read and write, 1 read only).
        /// </summary>
        public static int NewOwnerGroup(HostFixture host, int userId, int area, int right = 2, int optionsFlag = 0)
        {
            // A new Guid in the name keeps the groups that many tests create in the shared
            // database from sharing a name.
            var ownerGroupId = host.Db.Insert("ts_dataownergroup", new { name = "Group " + System.Guid.NewGuid() });
            // The row ties the user to the group for one area; optionsflag is 0 unless a caller
            // such as RoleJobStep passes another value.
            host.Db.Insert("ts_datapermission", new { userid = userId, ownergroupid = ownerGroupId, permissionarea = area, haswritepermission = right, optionsflag = optionsFlag });
            return ownerGroupId;
        }

        private AttachmentClient<T> Client<T>(string kind, out int userId)
        {
            var user = m_host.CreateUser();
            userId = user.UserId;
            return new AttachmentClient<T>(m_host, kind, user.Token);
        }

        [Fact]
        public void Activity() => Client<IActivityAttachmentService>("Activity", out _).RunFlow(NewRow(m_host, "ts_dataactivity"));

        [Fact]
        public void ContractDocument()
        {
            var client = Client<IContractDocumentAttachmentService>("ContractDocument", out var userId);
            // The attachment hangs on a contract confirmation; the contract above it needs a
            // person and a contract type, and it carries the owner group in area 3 on which the
            // user gets right 2.
            var contractId = NewRow(m_host, "ts_datacontract", new
            {
                personid = NewRow(m_host, "ts_dataperson"), contracttypeid = NewRow(m_host, "ts_datacontracttype", new { name = "Contract type" }),
                start = new System.DateTime(2030, 1, 1), end = new System.DateTime(2030, 12, 31), ownergroupid = NewOwnerGroup(m_host, userId, 3)
            });
            client.RunFlow(NewRow(m_host, "ts_datacontractconfirmation", new { contractid = contractId }));
        }

        [Fact]
        public void DutyRosterPeriodStatus()
        {
            var client = Client<IDutyRosterPeriodStatusAttachmentService>("DutyRosterPeriodStatus", out var userId);
            var period = new
            {
                departmentid = NewRow(m_host, "ts_datadepartment", new { name = "Department", ownergroupid = NewOwnerGroup(m_host, userId, 1) }),
                start = new System.DateTime(2040, 1, 2), end = new System.DateTime(2040, 1, 8),
                dutyrosterperiodstatusid = NewRow(m_host, "ts_datadutyrosterperiodstatus", new { name = "Open" })
            };
            var periodId = NewRow(m_host, "ts_datadutyrosterperiod", period);
            // RunFlow also gets a second period built from the same values, so it lies under the
            // same department and the same rights.
            client.RunFlow(periodId, NewRow(m_host, "ts_datadutyrosterperiod", period));

            // Only users with a permission on the department's owner group (area 1) may read it.
            client.Add(periodId, "a.txt", new byte[1]);
            var stranger = Client<IDutyRosterPeriodStatusAttachmentService>("DutyRosterPeriodStatus", out _);
            Assert.Equal("Permission denied", AttachmentClient<object>.Get(stranger.Call("GetDutyRosterPeriodStatusAttachment", ("DutyRosterPeriodStatusAttachmentId", periodId)), "Message"));
        }

        [Fact]
        public void MeasureParticipation() => Client<IMeasureParticipationAttachmentService>("MeasureParticipation", out _).RunFlow(NewRow(m_host, "ts_datameasureparticipation"));

        [Fact]
        public void MeasureType() => Client<IMeasureTypeAttachmentService>("MeasureType", out _).RunFlow(NewRow(m_host, "ts_datameasuretype"));

        [Fact]
        public void Order()
        {
            var client = Client<IOrderAttachmentService>("Order", out var userId);
            var costCenterId = NewRow(m_host, "ts_datacostcenter");
            // The order's rights come through its cost center: the owner group is linked in
            // ts_datacostcenterownergroup, not on the order row.
            m_host.Db.Insert("ts_datacostcenterownergroup", new { costcenterid = costCenterId, ownergroupid = NewOwnerGroup(m_host, userId, 4) });
            client.RunFlow(NewRow(m_host, "ts_dataorder", new { costcenterid = costCenterId }));

            // The owner of an order's cash fund may work with its attachments too.
            var cashFundId = NewRow(m_host, "ts_datacashfund", new { owneruserid = userId });
            // This order is inserted with a cash fund and no cost center from the test, so the
            // user's right to add can come only from owning the fund.
            client.Add(NewRow(m_host, "ts_dataorder", new { cashfundid = cashFundId }), "fund.txt", new byte[] { 1 });
        }

        [Fact]
        public void Production()
        {
            var client = Client<IProductionAttachmentService>("Production", out var userId);
            var ownerGroupId = NewOwnerGroup(m_host, userId, 6);
            int productionId = NewRow(m_host, "ts_dataproduction", new { ownergroupid = ownerGroupId }), otherId = NewRow(m_host, "ts_dataproduction");
            // Production links carry an OwnerId, passed as an extra parameter to RunFlow and to
            // each Add.
            client.RunFlow(productionId, null, ("OwnerId", ownerGroupId));

            var first = client.Id(client.Add(productionId, "a.txt", new byte[] { 1 }, ("OwnerId", ownerGroupId)));
            var second = client.Id(client.Add(otherId, "b.txt", new byte[] { 2 }, ("OwnerId", ownerGroupId)));
            var both = (System.Array)AttachmentClient<object>.Get(client.Ok("GetProductionsAttachments", ("ProductionIds", new[] { productionId, otherId })), "ProductionAttachments");
            // Links of both productions come back in one array; the test expects first and then
            // second, which is both the order of the ids and the order of creation.
            Assert.Equal(new[] { first, second }, new[] { client.Id(both.GetValue(0)), client.Id(both.GetValue(1)) });

            // A link may only go to an owner group the user may write to.
            var readOnlyGroupId = NewOwnerGroup(m_host, userId, 6, 1);
            var response = client.Call("AddProductionAttachment", ("ProductionId", productionId), ("FileName", "c.txt"),
                ("Stream", new System.IO.MemoryStream(new byte[1])), ("OwnerId", readOnlyGroupId));
            // With right 1 the group is read only, so the add fails, and the message starts with
            // the reason for the refusal.
            Assert.StartsWith("AddAttachment Failed Permission denied to create attachment links for owner", (string)AttachmentClient<object>.Get(response, "Message"));
        }

        [Fact]
        public void RoleJobStep()
        {
            var client = Client<IRoleJobStepAttachmentService>("RoleJobStep", out var userId);
            // Rights reach the step through its role, which carries modul 1 and an owner group in
            // area 10 with right 2 and options flag 2; the step's category has
            // ispreparationorscenestep set to 1.
            var roleId = NewRow(m_host, "ts_datarole",
                new { name = "Role", productionid = NewRow(m_host, "ts_dataproduction"), modul = 1, ownergroupid = NewOwnerGroup(m_host, userId, 10, 2, 2) });
            var categoryId = NewRow(m_host, "ts_datarolejobstepcategory", new { ispreparationorscenestep = 1 });
            client.RunFlow(NewRow(m_host, "ts_datarolejobstep", new { roleid = roleId, rolejobstepcategoryid = categoryId }));
        }

        [Fact]
        public void Stage() => Client<IStageAttachmentService>("Stage", out _).RunFlow(NewRow(m_host, "ts_datalocation"));

        [Fact]
        public void Tour() => Client<ITourAttachmentService>("Tour", out _).RunFlow(NewRow(m_host, "ts_datatour"));

        [Fact]
        public void TravelStep()
        {
            var client = Client<ITravelStepAttachmentService>("TravelStep", out var userId);
            // Rights come from the travel's owner group in area 11, one level above the step.
            var travelId = NewRow(m_host, "ts_datatravel", new { ownergroupid = NewOwnerGroup(m_host, userId, 11) });
            client.RunFlow(NewRow(m_host, "ts_datatravelstep", new { travelid = travelId }));
        }
        [Fact]
        public void Person()
        {
            var client = Client<IPersonAttachmentService>("Person", out var userId);
            var ownerGroupId = NewOwnerGroup(m_host, userId, 5);
            // The person row links its owner group through besitzergruppeid; the test gives
            // otherId no group.
            int personId = NewRow(m_host, "ts_dataperson", new { besitzergruppeid = ownerGroupId }), otherId = NewRow(m_host, "ts_dataperson");
            client.RunFlow(personId, null, ("OwnerId", ownerGroupId));

            var photo = client.Add(personId, "photo.png", AttachmentRuleTests.Png(60, 30), ("OwnerId", ownerGroupId));
            client.Add(otherId, "other.txt", new byte[] { 1 }, ("OwnerId", ownerGroupId));
            // PictureUsage is set locally and then saved, after which the list filtered by Photo
            // returns only this link.
            AttachmentClient<object>.Set(photo, "PictureUsage", SpecialPictureUsage.Photo);
            client.Ok("UpdatePersonAttachment", ("PersonAttachment", photo));
            var photos = AttachmentClient<object>.Get(client.Ok("GetPersonAttachments", ("PersonId", personId), ("SpecialPictureUsage", (SpecialPictureUsage?)SpecialPictureUsage.Photo)), "PersonAttachments");
            Assert.Equal(new[] { client.Id(photo) }, ((object[])photos).Select(client.Id));
            // The batch call takes several person ids and returns the links of both persons, two
            // in all.
            var all = AttachmentClient<object>.Get(client.Ok("GetPersonsAttachments", ("PersonIds", new[] { personId, otherId })), "PersonAttachments");
            Assert.Equal(2, ((object[])all).Length);
            // The 60×30 photo scaled to width 30 in landscape comes back 15 high.
            Assert.Equal(15, AttachmentRuleTests.Thumbnail(client, "GetPersonAttachmentThumbnailData", client.Id(photo), 30, false).Height);
        }

        [Fact]
        public void Resource()
        {
            var client = Client<IResourceAttachmentService>("Resource", out var userId);
            client.RunFlow(NewRow(m_host, "ts_dataresource", new { ownerid = NewOwnerGroup(m_host, userId, 7) }));
        }

        [Fact]
        public void ResourceContainer()
        {
            var client = Client<IResourceContainerAttachmentService>("ResourceContainer", out var userId);
            var containerId = NewRow(m_host, "ts_dataresourcecontainer", new { ownergroupid = NewOwnerGroup(m_host, userId, 8) });
            client.RunFlow(containerId);

            var image = client.Id(client.Add(containerId, "image.png", AttachmentRuleTests.Png(40, 80)));
            // A 40×80 image asked for at 20 in portrait has its height set to 20 and its width
            // halved to 10.
            Assert.Equal(10, AttachmentRuleTests.Thumbnail(client, "GetResourceContainerAttachmentThumbnailData", image, 20, true).Width);
        }

        /// <summary>
        /// Resource objects get their rights from the resource above them: the resource row has an
        /// owner group in area 9 on which the new user has right 2. Returns the object's id and
        /// hands the client back through out.
        /// </summary>
        private int NewResourceObject<T>(string kind, out AttachmentClient<T> client)
        {
            client = Client<T>(kind, out var userId);
            var resourceId = NewRow(m_host, "ts_dataresource", new { ownerid = NewOwnerGroup(m_host, userId, 9) });
            return NewRow(m_host, "ts_dataresourceobject", new { resourceid = resourceId });
        }

        [Fact]
        public void ResourceObject()
        {
            // second has no resource set by the test, so the user has no rights on it.
            int first = NewResourceObject<IResourceObjectAttachmentService>("ResourceObject", out var client), second = NewRow(m_host, "ts_dataresourceobject");
            client.RunFlow(first);

            var added = client.Id(client.Add(first, "a.txt", new byte[] { 1 }));
            // The unknown -1 and the second object add nothing and do not fail the call; only the
            // link added after the flow comes back, so the flow leaves no link behind on first.
            var both = AttachmentClient<object>.Get(client.Ok("GetResourceObjectsAttachments", ("ResourceObjectIds", new[] { first, second, -1 })), "ResourceObjectAttachments");
            Assert.Equal(new[] { added }, ((object[])both).Select(client.Id));
        }

        [Fact]
        public void Instrument()
        {
            var instrumentId = NewResourceObject<IInstrumentAttachmentService>("Instrument", out var client);
            client.RunFlow(instrumentId);
            // Instrument links are kept in their own InstrumentAttachments folder, checked through
            // IsStored.
            Assert.True(AttachmentRuleTests.IsStored(m_host, "InstrumentAttachments", client.Id(client.Add(instrumentId, "a.pdf", new byte[] { 1 }))));
        }

        [Fact]
        public void Score()
        {
            var scoreId = NewResourceObject<IScoreAttachmentService>("Score", out var client);
            client.RunFlow(scoreId);
            var score = client.Add(scoreId, "score.pdf", new byte[] { 1 });
            // A .pdf file is typed as Document.
            Assert.Equal(AttachmentFileType.Document, AttachmentClient<object>.Get(score, "FileType"));
            Assert.True(AttachmentRuleTests.IsStored(m_host, "ScoreAttachments", client.Id(score)));
            // Unlike GetProductionsAttachments or GetPersonsAttachments, the batch read of scores
            // answers Not supported.
            Assert.Equal("Not supported.", AttachmentClient<object>.Get(client.Call("GetScoresAttachments"), "Message"));
        }

        [Fact]
        public void Template() => Client<ITemplateAttachmentService>("Template", out _).RunFlow(NewRow(m_host, "ts_datatemplate"), NewRow(m_host, "ts_datatemplate"));
    }
}
