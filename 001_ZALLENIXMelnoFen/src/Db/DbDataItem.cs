/*
 * Builds database mapping metadata by reflection when an item is constructed. The constructor
 * calls Init, which fills the subclass-supplied DataTypeInfo only while it is still null. Table
 * name and alias come from the type's DbTableAttribute. Each public property goes to
 * DataTypeInfo.Add with its first DbFieldAttribute and ParamFieldAttribute, and either may be
 * null. At the end the field-id and name maps must have equal counts unless validation is
 * disabled.
 */
using System;
using System.Reflection;
using ZALLENIX.MelnoFen.Attributes;

namespace ZALLENIX.MelnoFen.Db
{
    public abstract class DbDataItem : IDataItem
    {
        protected static readonly byte[] Empty = new byte[0];
        public const uint AllDbFields = 0xffffffff;
        public abstract DataTypeInfo DataTypeInfo { get; protected set; }

        protected DbDataItem()
        {
            // Init runs inside the base constructor, so a subclass's DataTypeInfo accessors
            // execute before the subclass constructor body.
            Init();
        }

        public virtual void ReadFinished()
        {
        }

        private void Init()
        {
            lock (this)
            {
                // If the subclass already returns a non-null value, the whole reflection scan is
                // skipped.
                if (DataTypeInfo == null)
                {
                    DataTypeInfo = new DataTypeInfo();
                    PropertyInfo[] pi = null;
                    Type t = GetType();

                    DbTableAttribute da = null;
                    // Passing false ignores attributes inherited from base types; without the
                    // attribute, table name and alias stay unset and the final check is skipped.
                    var db = (DbTableAttribute[]) t.GetCustomAttributes(typeof (DbTableAttribute), false);
                    if (db != null && db.Length > 0)
                        da = db[0];
                    if (da != null)
                    {
                        DataTypeInfo.TableName = da.TableName;
                        DataTypeInfo.TableAlias = da.TableAlias;
                    }

                    pi = t.GetProperties();
                    foreach (var p in pi)
                    {
                        ParamFieldAttribute pf = null;
                        DbFieldAttribute df = null;
                        DbFieldAttribute[] dbs = (DbFieldAttribute[]) p.GetCustomAttributes(typeof (DbFieldAttribute), false);

                        if (dbs != null && dbs.Length > 0)
                            df = dbs[0];

                        var pfs = (ParamFieldAttribute[]) p.GetCustomAttributes(typeof (ParamFieldAttribute), false);

                        if (pfs != null && pfs.Length > 0)
                        {
                            pf = pfs[0];
                            // A ParamFieldAttribute with a null or empty Name aborts construction
                            // of the item.
                            if (string.IsNullOrEmpty(pf.Name))
                                throw new ArgumentException(string.Format(
                                    "Parameter Name must not be empty for property {0} in class {1}", p.Name,
                                    p.DeclaringType.Name));
                        }

                        DataTypeInfo.Add(df, pf, p);
                    }

                    // This check runs only when a DbTableAttribute is present, and a count
                    // mismatch makes construction throw.
                    if (da != null && (!da.DisableValidation &&
                                       (DataTypeInfo.MapByFieldId.Count != DataTypeInfo.MapByName.Count)))
                        throw new CustomAttributeFormatException(
                            string.Format(
                                "Something wrong in attributes (Id count!=Db fields count). Check fieldId and FieldName for type {0}",
                                t.Name));
                }
            }
        }
    }
}
