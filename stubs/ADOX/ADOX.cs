// STAND-IN for the ADOX COM type library ("Microsoft ADO Ext. for DDL and Security"), which no
// package serves and dotnet build cannot import. Only the members DLFBuilder.CreateDLFDB calls.
// The tables and columns are collected here and handed on, late-bound, to the real ADOX COM objects
// when Catalog.Tables.Append runs; that works on Windows only, elsewhere Create throws.
using System;
using System.Collections.Generic;

namespace ADOX
{
    public enum DataTypeEnum
    {
        adSmallInt = 2,
        adInteger = 3,
        adSingle = 4,
        adDouble = 5,
        adDate = 7,
        adBoolean = 11,
        adVarWChar = 202,
        adLongVarBinary = 205
    }

    [Flags]
    public enum ColumnAttributesEnum
    {
        adColFixed = 1,
        adColNullable = 2
    }

    public class Column
    {
        public string Name { get; set; }
        public DataTypeEnum Type { get; set; }
        public int DefinedSize { get; set; }
        public ColumnAttributesEnum Attributes { get; set; }
    }

    public class Columns
    {
        private readonly List<Column> _columns = new List<Column>();

        public void Append(string name, DataTypeEnum type, int definedSize)
        {
            _columns.Add(new Column { Name = name, Type = type, DefinedSize = definedSize });
        }

        public Column this[string name]
        {
            get { return _columns.Find(c => c.Name == name) ?? throw new KeyNotFoundException(name); }
        }

        internal IEnumerable<Column> All { get { return _columns; } }
    }

    public class Table
    {
        public string Name { get; set; }
        public Columns Columns { get; } = new Columns();
    }

    public class Tables
    {
        private readonly Catalog _catalog;

        internal Tables(Catalog catalog) { _catalog = catalog; }

        /// <summary>
        /// Builds the table in the database with the columns it has now.
        /// </summary>
        public void Append(Table table)
        {
            dynamic comTable = Catalog.CreateCom("ADOX.Table");
            comTable.Name = table.Name;
            foreach (Column c in table.Columns.All)
            {
                comTable.Columns.Append(c.Name, (int)c.Type, c.DefinedSize);
                if (c.Attributes != 0) comTable.Columns[c.Name].Attributes = (int)c.Attributes;
            }
            _catalog.Com.Tables.Append(comTable);
        }
    }

    public class Catalog
    {
        internal dynamic Com;

        public Catalog() { Tables = new Tables(this); }

        public Tables Tables { get; }

        /// <summary>
        /// The connection Create opened on the new database, or null before it.
        /// </summary>
        public object ActiveConnection { get { return Com == null ? null : Com.ActiveConnection; } }

        /// <summary>
        /// Creates the database the connection string names.
        /// </summary>
        public object Create(string connectString)
        {
            Com = CreateCom("ADOX.Catalog");
            return Com.Create(connectString);
        }

        internal static dynamic CreateCom(string progId)
        {
            Type type = OperatingSystem.IsWindows() ? Type.GetTypeFromProgID(progId) : null;
            if (type == null) throw new PlatformNotSupportedException(progId + " (ADOX) is not registered on this machine.");
            return Activator.CreateInstance(type);
        }
    }
}
