/*
 * Person as sent over WCF: id, name parts and an optional mail address.
 */
using System.Runtime.Serialization;

namespace Jalbeno.WCF.Common.Contracts.DataContracts
{
    [DataContract]
    public class Person
    {
        [DataMember]
        public int PersonId { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string FirstNameCode { get; set; }

        /// <summary>
        /// KeyName is a member of its own, not built from the name parts here.
        /// </summary>
        [DataMember]
        public string KeyName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// The person's first mail address, or null.
        /// </summary>
        [DataMember]
        public string EmailAddress { get; set; }
    }
}
