/*
 * Court data for a folder, stored in SQLite and turned into short display strings. ToString and
 * RoleNumberString both pass their parts through AppendString, which skips null or empty values
 * and adds one space after each value it keeps. The trailing space is then trimmed. SubProcedure
 * is shown with a "Sub " prefix.
 */
using SQLite;
using System;
using System.Text;

namespace Domain
{
    public class JudicialData : IServerEntity
    {
        private const string BlankSpace = " ";

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        // Global Primary Key
        public int ServerId { get; set; }
        // Number of role
        public string RoleNumber { get; set; }
        // Judges name
        public string JudgeName { get; set; }
        // Authority city
        public string AuthorityCity { get; set; }
        // Sub procedure
        public string SubProcedure { get; set; }
        // Primary key of the folder
        public int FolderId { get; set; }
        // Signature of the court
        public string AuthoritySignature { get; set; }
        // Section number
        public string SectionNumber { get; set; }

        /// <summary>
        /// For example, RoleNumber "123", SubProcedure "2" and AuthorityCity "C" give "123 Sub 2
        /// C". With SubProcedure empty the result is "123 C".
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            this.AppendString(result, this.RoleNumber);
            this.AppendString(result, this.SubProcedureString);
            this.AppendString(result, this.AuthorityCity);
            return result.ToString().Trim();
        }

        /// <summary>
        /// Same as ToString without the city, so the same example yields "123 Sub 2".
        /// </summary>
        public string RoleNumberString { get { return this.ComposeRoleNumberString(); } }

        [Ignore]
        public string Authority { get; set; }
        [Ignore]
        public string Process { get; set; }
        /// <summary>
        /// Returns null or empty input unchanged, so AppendString drops it instead of writing a
        /// bare "Sub".
        /// </summary>
        private string SubProcedureString
        {
            get
            {
                if (!string.IsNullOrEmpty(this.SubProcedure))
                {
                    return string.Format("Sub {0}", this.SubProcedure);
                }
                return this.SubProcedure;
            }
        }

        private string ComposeRoleNumberString()
        {
            StringBuilder result = new StringBuilder();
            this.AppendString(result, this.RoleNumber);
            this.AppendString(result, this.SubProcedureString);
            return result.ToString().Trim();
        }

        private void AppendString(StringBuilder sb, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                sb.Append(value).Append(BlankSpace);
            }
        }
    }
}
