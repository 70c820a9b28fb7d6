/*
 * Holds one activity row as three bindable text fields and compares two rows on a column chosen by
 * a key string.
 */
using System;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class ActivityItemViewModel : PropertyChangedBase
    {
        private const String TimestampKey = "Timestamp";
        private const String DescriptionKey = "Description";

        public String Timestamp { get; set; }
        public String Description { get; set; }
        public String Status { get; set; }

        /// <summary>
        /// Compares with String.CompareTo on the field named by the key; since Equals is
        /// case-sensitive, any key other than exactly Timestamp or Description falls through to
        /// Status. Timestamps compare as text, not as times, so "10" sorts before "9".
        /// </summary>
        public int CompareTo(ActivityItemViewModel other, String field)
        {
            int result;

            if(field.Equals(TimestampKey))
            {
                result = Timestamp.CompareTo(other.Timestamp);
            }
            else if(field.Equals(DescriptionKey))
            {
                result = Description.CompareTo(other.Description);
            }
            else
            {
                result = Status.CompareTo(other.Status);
            }

            return result;
        }
    }
}
