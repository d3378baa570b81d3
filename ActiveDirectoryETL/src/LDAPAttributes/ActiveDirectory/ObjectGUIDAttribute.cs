/*
 * Fixes the GUID attribute to the single-valued objectGUID attribute.
 */
namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    public class ObjectGUIDAttribute : GUIDTypeAttribute
    {
        public ObjectGUIDAttribute() : base("objectGUID", "OCTETSTRING", false)
        {
        }
    }
}
