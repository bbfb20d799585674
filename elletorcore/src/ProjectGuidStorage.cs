using System;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace elletor.core
{
    /// <summary>
    /// Keeps GUIDs on the project's information element, in extensible storage: one schema per key,
    /// whose id is derived from the key.
    /// </summary>
    public static class ProjectGuidStorage
    {
        /// <summary>
        /// Reads the GUID kept under the key; when there is none and createIfMissing is set, a new
        /// one is made and kept.
        /// </summary>
        public static bool Get(Document doc, string key, out Guid id, bool createIfMissing = false)
        {
            id = Guid.Empty;
            Element projectInfo = doc.ProjectInformation;
            Guid schemaGuid;
            using (MD5 md5 = MD5.Create())
                schemaGuid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(key)));

            Schema schema = Schema.Lookup(schemaGuid);
            Entity entity = schema == null ? null : projectInfo.GetEntity(schema);
            if (entity != null && entity.IsValid() && Guid.TryParse(entity.Get<string>(key), out id))
                return true;
            if (!createIfMissing)
                return false;

            if (schema == null)
            {
                SchemaBuilder builder = new SchemaBuilder(schemaGuid);
                builder.SetSchemaName(key);
                builder.SetReadAccessLevel(AccessLevel.Public);
                builder.SetWriteAccessLevel(AccessLevel.Public);
                builder.AddSimpleField(key, typeof(string));
                schema = builder.Finish();
            }
            id = Guid.NewGuid();
            entity = new Entity(schema);
            entity.Set(key, id.ToString());
            using (Transaction t = new Transaction(doc, "ElleTor project id"))
            {
                t.Start();
                projectInfo.SetEntity(entity);
                t.Commit();
            }
            return true;
        }
    }
}
