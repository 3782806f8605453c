/*
 * Builds a small two-table sample database with VistaDB if the file is missing, then opens it
 * read-only and reads its structure. It prints each table's row count and two SQL scripts for a
 * migrated copy: the first as read, the second after every table's MigrateData flag is set. It
 * then clears one column's Checked flag and saves that selection to XML. Finally it reads a fresh
 * structure from the database and loads the XML into it. Create has to run before the open because
 * the open expects the file to exist, and the same DDA serves both.
 */
using System;
using System.IO;
using DBStructure;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Provider;
using VistaDBReader;

namespace BackEnd.Examples
{
    // DBStructure: reads a VistaDB database's structure, prints the SQL script that re-creates it
    // without and with data, saves the migration selection to XML and loads it back.
    internal static class MigrationExample
    {
        /// <summary>
        /// An existing file is used as it stands, but the later structure[0].Columns[2] assumes at
        /// least one table with at least three columns, which only the schema built by Create
        /// guarantees.
        /// </summary>
        public static void Run(string fileName)
        {
            using (IVistaDBDDA dda = VistaDBEngine.Connections.OpenDDA())
            {
                if (!File.Exists(fileName))
                    Create(dda, fileName);

                using (IVistaDBDatabase db = dda.OpenDatabase(fileName, VistaDBDatabaseOpenMode.NonexclusiveReadOnly, null))
                {
                    // The reader wraps the open database and answers the row counts and script
                    // generation, so it is only used inside the database's using block.
                    VistaDB5Reader reader = new VistaDB5Reader(db);
                    DatabaseStructure structure = reader.GetDatabaseStructure();
                    for (int i = 0; i < structure.TableCount; i++)
                        Console.WriteLine("{0}: {1} rows", structure[i].TableName, reader.GetTableRowCount(structure[i].TableName));

                    // ChangeExtension replaces only the last extension, so "shop.vdb5" becomes
                    // "shop.migrated.vdb5".
                    string target = Path.ChangeExtension(fileName, ".migrated.vdb5");
                    Console.WriteLine("---- script without data");
                    // No table has MigrateData set yet at this call, which is what distinguishes
                    // this script from the second one.
                    Console.WriteLine(structure.GenerateSQLScript(target, null, reader, false));

                    for (int i = 0; i < structure.TableCount; i++)
                        structure[i].MigrateData = true;
                    Console.WriteLine("---- script with data");
                    Console.WriteLine(structure.GenerateSQLScript(target, null, reader, false));

                    // leave the customers' city out of the migration and keep that choice in an XML file
                    structure[0].Columns[2].Checked = false;
                    // For example, "shop.vdb5" becomes "shop.selection.xml".
                    string selectionFile = Path.ChangeExtension(fileName, ".selection.xml");
                    structure.Save(selectionFile, "migration example");

                    // A new structure is read instead of reusing the edited one, so any column
                    // printed as left out comes from the loaded file and not from the flag cleared
                    // above.
                    DatabaseStructure loaded = reader.GetDatabaseStructure();
                    Console.WriteLine("---- selection loaded from {0}: {1}", selectionFile, loaded.Load(selectionFile));
                    for (int i = 0; i < loaded.TableCount; i++)
                        for (int j = 0; j < loaded[i].Columns.Count; j++)
                            Console.WriteLine("{0}.{1}: {2}", loaded[i].TableName, loaded[i].Columns[j].ColumnName,
                                loaded[i].Columns[j].Checked ? "migrated" : "left out");
                }
            }
        }

        /// <summary>
        /// Customers is created before Orders because the Orders foreign key names Customers as its
        /// target. The table each CreateTable returns is disposed at once, since only the schema is
        /// needed. Rows and the view then go through a connection that wraps the same open
        /// database.
        /// </summary>
        private static void Create(IVistaDBDDA dda, string fileName)
        {
            using (IVistaDBDatabase db = dda.CreateDatabase(fileName, null, 4, 1033, false, "DBStructure migration example"))
            {
                IVistaDBTableSchema customers = db.NewTable("Customers");
                customers.AddColumn("ID", VistaDBType.Int, 0, 0);
                customers.DefineColumnAttributes("ID", false, false, false, false, "Customer number", null);
                // The Orders rows below refer to customers 1 and 3, which relies on this identity
                // numbering the three inserted customers upward from 1.
                customers.DefineIdentity("ID", "1", "1");
                customers.AddColumn("Name", VistaDBType.NVarChar, 50, 0);
                customers.DefineColumnAttributes("Name", false, false, false, false, null, "Full name");
                customers.AddColumn("City", VistaDBType.NVarChar, 30, 1252);
                // The default is an SQL expression, hence the inner quotes. The second insert
                // omits City and so takes this default.
                customers.DefineDefaultValue("City", "'Oslo'", false, null);
                customers.AddColumn("Active", VistaDBType.Bit, 0, 0);
                customers.DefineDefaultValue("Active", "1", false, null);
                customers.DefineIndex("PK_Customers", "ID", true, true);
                customers.DefineIndex("IX_Name", "Name", false, false);
                customers.DefineConstraint("CK_Name", "Name <> ''", "A customer has a name", true, true, false);
                db.CreateTable(customers, false, false).Dispose();

                IVistaDBTableSchema orders = db.NewTable("Orders");
                orders.AddColumn("ID", VistaDBType.Int, 0, 0);
                orders.DefineIdentity("ID", "100", "10");
                orders.AddColumn("CustomerID", VistaDBType.Int, 0, 0);
                orders.AddColumn("Amount", VistaDBType.Money, 0, 0);
                orders.AddColumn("Ordered", VistaDBType.DateTime, 0, 0);
                orders.DefineIndex("PK_Orders", "ID", true, true);
                // The key expression carries its own sort direction, so this index orders newest
                // first.
                orders.DefineIndex("IX_Ordered", "Ordered DESC", false, false);
                orders.DefineForeignKey("FK_Orders_Customers", "CustomerID", "Customers",
                    VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.None, "Orders of a customer");
                db.CreateTable(orders, false, false).Dispose();

                using (VistaDBConnection connection = new VistaDBConnection(db))
                {
                    // The statements run in order. The customers come first so that the orders'
                    // CustomerID values exist for the foreign key, and the view comes last because
                    // it joins both tables. A doubled quote inside a literal stands for one
                    // apostrophe.
                    foreach (string sql in new[]
                    {
                        "INSERT INTO Customers (Name, City) VALUES ('Alda', 'Bergen')",
                        "INSERT INTO Customers (Name) VALUES ('Vio')",
                        "INSERT INTO Customers (Name, City, Active) VALUES ('O''Brien', 'Cork', 0)",
                        "INSERT INTO Orders (CustomerID, Amount, Ordered) VALUES (1, 12.50, '2024-01-15 10:30:00')",
                        "INSERT INTO Orders (CustomerID, Amount, Ordered) VALUES (1, 240.00, '2024-02-01 09:00:00')",
                        "INSERT INTO Orders (CustomerID, Amount, Ordered) VALUES (3, 99.99, '2024-03-20 16:45:00')",
                        "CREATE VIEW [BigOrders] DESCRIPTION [Orders over 100] AS SELECT Name, Amount FROM Orders JOIN Customers ON Customers.ID = Orders.CustomerID WHERE Amount > 100"
                    })
                        using (VistaDBCommand command = new VistaDBCommand(sql, connection))
                            command.ExecuteNonQuery();
                }
            }
        }
    }
}
