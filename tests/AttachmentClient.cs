using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using Xunit;

namespace Jalbeno.Tests
{
    /// <summary>
    /// Calls an attachment service through its contract by the names all of them follow: for the kind "Activity",
    /// operations such as AddActivityAttachment take an AddActivityAttachmentRequest whose ActivityId names the
    /// parent and answer with the data contract ActivityAttachment, whose ActivityAttachmentId names the link.
    /// </summary>
    public class AttachmentClient<TChannel>
    {
        private readonly HostFixture m_host;

        public AttachmentClient(HostFixture host, string kind, string token)
        {
            m_host = host;
            Kind = kind;
            Token = token;
        }

        public string Kind { get; }
        public string Token { get; }
        public string A => Kind + "Attachment";

        public bool HasOperation(string operation) => typeof(TChannel).GetMethod(operation) != null;

        /// <summary>
        /// Calls the operation with a request of these member values, sending the database identifier. A stream
        /// in the response is read into a MemoryStream.
        /// </summary>
        public object Call(string operation, params (string Name, object Value)[] members)
        {
            var method = typeof(TChannel).GetMethod(operation);
            var request = Activator.CreateInstance(method.GetParameters()[0].ParameterType);
            foreach (var (name, value) in members)
            {
                request.GetType().GetProperty(name).SetValue(request, value);
            }

            return m_host.Call<TChannel, object>(Kind + "AttachmentService.svc", Token, channel =>
            {
                object response;
                try
                {
                    response = method.Invoke(channel, new[] { request });
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }

                var stream = response.GetType().GetProperty("Stream");
                if (stream != null)
                {
                    var copy = new MemoryStream();
                    ((Stream)stream.GetValue(response)).CopyTo(copy);
                    stream.SetValue(response, copy);
                }

                return response;
            }, true);
        }

        /// <summary>
        /// Calls the operation and checks that it succeeded.
        /// </summary>
        public object Ok(string operation, params (string, object)[] members)
        {
            var response = Call(operation, members);
            Assert.True((bool)Get(response, "Success"), (string)Get(response, "Message"));
            return response;
        }

        public static object Get(object item, string member) => item.GetType().GetProperty(member).GetValue(item);

        public static void Set(object item, string member, object value) => item.GetType().GetProperty(member)?.SetValue(item, value);

        public object Add(int parentId, string fileName, byte[] content, params (string, object)[] members) =>
            Get(Ok("Add" + A, members.Concat(new (string, object)[] { (Kind + "Id", parentId), ("FileName", fileName), ("Stream", new MemoryStream(content)) }).ToArray()), A);

        public int Id(object attachment) => (int)Get(attachment, A + "Id");

        public object[] List(int parentId) => ((Array)Get(Ok("Get" + A + "s", (Kind + "Id", parentId)), A + "s")).Cast<object>().ToArray();

        public byte[] Data(int attachmentId, long? from = null, long? to = null)
        {
            var members = new List<(string, object)> { (A + "Id", attachmentId) };
            if (from != null)
            {
                members.AddRange(new (string, object)[] { ("RangeFrom", from), ("RangeTo", to) });
            }

            return ((MemoryStream)Get(Ok("Get" + A + "Data", members.ToArray()), "Stream")).ToArray();
        }

        public bool Has(int parentId) => (bool)Get(Ok("Has" + A + "s", (Kind + "Id", parentId)), "HasAttachments");

        /// <summary>
        /// What a client does with a parent's attachments: adds two files, lists them, reads one's metadata, its
        /// content and a byte range of it, renames it and changes its note and sort, replaces its content, asks
        /// whether the parent has attachments, deletes one, then all. A parent that is its own link holds one
        /// attachment, so the second file goes to a second parent.
        /// </summary>
        public void RunFlow(int parentId, int? secondParentId = null, params (string, object)[] addMembers)
        {
            var content = Encoding.UTF8.GetBytes("Content of the first file");
            var first = Add(parentId, "first.txt", content, addMembers);
            var second = Add(secondParentId ?? parentId, "second.txt", Encoding.UTF8.GetBytes("Second"), addMembers);
            Assert.Equal("first.txt", Get(first, "Name"));
            Assert.Equal("first.txt", Get(first, "OriginalFileName"));
            Assert.Equal(parentId, Get(first, Kind + "Id"));
            Assert.Equal((long)content.Length, Get(first, "FileLength"));
            var id = Id(first);

            if (HasOperation("Get" + A + "s"))
            {
                Assert.Equal(new[] { id, Id(second) }, List(parentId).Select(Id).OrderBy(i => i));
            }

            var attachment = Get(Ok("Get" + A, (A + "Id", id)), A);
            Assert.Equal("first.txt", Get(attachment, "Name"));
            Assert.Equal(content, Data(id));
            if (typeof(TChannel).Assembly.GetType(typeof(TChannel).Namespace.Replace("ServiceContracts", "MessageContracts") + ".Get" + A + "DataRequest")
                    ?.GetProperty("RangeFrom") != null)
            {
                Assert.Equal(content.Skip(3).Take(5), Data(id, 3, 7));
                Assert.Equal(content.Skip(20), Data(id, 20));
            }

            Set(attachment, "Name", "renamed.txt");
            Set(attachment, "Note", "A note");
            Set(attachment, "Sort", 7);
            var updated = Get(Ok("Update" + A, (A, attachment)), A);
            Assert.Equal("renamed.txt", Get(updated, "Name"));
            Assert.Equal(updated.GetType().GetProperty("Note") == null ? null : "A note", updated.GetType().GetProperty("Note")?.GetValue(updated));
            Assert.Equal(updated.GetType().GetProperty("Sort") == null ? null : (object)7, updated.GetType().GetProperty("Sort")?.GetValue(updated));

            var newContent = Encoding.UTF8.GetBytes("New content");
            var replaced = Get(Ok("Update" + A + "Data", (A + "Id", id), ("FileName", "new.txt"), ("Stream", new MemoryStream(newContent))), A);
            Assert.Equal(id, Id(replaced));
            Assert.Equal("new.txt", Get(replaced, "OriginalFileName"));
            Assert.Equal((long)newContent.Length, Get(replaced, "FileLength"));
            Assert.Equal(newContent, Data(id));
            Assert.True(Has(parentId));

            Ok("Delete" + A, (A + "Id", Id(second)));
            Assert.False((bool)Get(Call("Get" + A, (A + "Id", Id(second))), "Success"));
            Ok(HasOperation("Delete" + A + "s") ? "Delete" + A + "s" : "Delete" + A, HasOperation("Delete" + A + "s") ? (Kind + "Id", (object)parentId) : (A + "Id", id));
            Assert.False(Has(parentId));
            Assert.False(Has(secondParentId ?? parentId));
        }
    }
}
