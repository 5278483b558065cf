/*
 * Wraps a SharePoint client Field behind ISPField. Each getter reads one property of the wrapped
 * Field without loading it, so the Field passed to the constructor must already have those
 * properties loaded.
 */
using SharePointCOM;
using Microsoft.SharePoint.Client;

namespace SharePoint2013
{
    public class SPField : ISPField
    {
        Field _field;

        public SPField()
        { }

        public SPField(Field field)
        {
            _field = field;
        }

        public string GetTitle()
        {
            return _field.Title;
        }

        public string GetInternalName()
        {
            return _field.InternalName;
        }

        public string GetTypeAsString()
        {
            return _field.TypeAsString;
        }

        public bool IsHidden()
        {
            return _field.Hidden;
        }
    }
}
