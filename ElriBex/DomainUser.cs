/*
 * Holds four public string fields describing a user and its domain, with a ToString that renders
 * each field as a label and value.
 */
namespace ElriBex
{
    public class DomainUser
    {
        public string DomainName;

        public string Email;

        public string Name;

        public string UserId;

        /// <summary>
        /// A null field prints as [null].
        /// </summary>
        public override string ToString()
        {
            return ("DomainUser" +
                ", DomainName: " + (DomainName == null ? "[null]" : DomainName) +
                ", Email: " + (Email == null ? "[null]" : Email) +
                ", Name: " + (Name == null ? "[null]" : Name.ToString()) +
                ", UserId: " + (UserId == null ? "[null]" : UserId));
        }
    }
}
