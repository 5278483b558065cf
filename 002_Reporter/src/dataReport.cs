/*
 * Holds plain report settings: a group's count flag with its sub-count list, and a field's name
 * and numeric type.
 */
using System.Collections;
using System.Windows.Forms;

namespace Reporter
{
    public class ReportGroup
    {
        public bool bCount;
        public ArrayList arSubCount;

        public void Clear()
        {
            bCount = false;
            // A null list is left null, since Clear never creates one.
            if (arSubCount != null) arSubCount.Clear();
        }
    }

    public class ReportField
    {
        public string sFieldName;
        public int nFieldType;
    }
}
