/*
 * Holds the fields of one logged error. Equality and hashing both go through a newline-joined
 * string of all nine fields, so equal details always hash alike.
 */
namespace Mivenor.Logging
{
    /// <summary>
    /// One logged error; two details are equal when every field is equal.
    /// </summary>
    public class LogDetail
    {
        public string Application { get; set; }
        public string Assembly { get; set; }
        public string ClassName { get; set; }
        public string Exception { get; set; }
        public string MachineName { get; set; }
        public string Message { get; set; }
        public string Method { get; set; }
        public string Severity { get; set; }
        public string UserName { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as LogDetail;
            // string.Join writes a null field as empty, so a null field and an empty field compare
            // equal.
            return other != null && ToString() == other.ToString();
        }

        public override int GetHashCode()
        {
            // The hash follows the field values, so a detail whose fields change after it is used
            // as a dictionary key or set member is no longer found there.
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Join("\n", Application, Assembly, ClassName, Exception, MachineName, Message, Method, Severity, UserName);
        }
    }
}
