/*
 * Tests the DBStructure model and the VistaDB5Reader against a small shop database built for each
 * test through the VistaDB DDA engine. Shop creates and fills the database, keeps it in the db
 * field and returns a reader over it. Each test then reads a DatabaseStructure, changes its
 * Checked or MigrateData flags, and checks the name conversion, the saved selection, the SQL
 * literals or the migration script. Script turns the platform's newlines into "\n" so the expected
 * texts stay the same on every platform.
 */
using System;
using System.Globalization;
using System.IO;
using DBStructure;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Provider;
using VistaDBReader;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder and engine
    /// connection, and Dispose runs after each one.
    /// </summary>
    public class DBStructureTests : IDisposable
    {
        /// <summary>
        /// A dash-free Guid under the temp path gives every test instance a folder of its own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "backend-tests", Guid.NewGuid().ToString("N"));
        private readonly IVistaDBDDA dda = VistaDBEngine.Connections.OpenDDA();
        /// <summary>
        /// Stays null until Shop runs; SqlLiteralsAreValid and ConvertMakesNamesFitForMigration
        /// never set it.
        /// </summary>
        private IVistaDBDatabase db;

        public DBStructureTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The database is closed first, then the engine is released, then the folder is
            // deleted recursively with the database file in it.
            db?.Close();
            dda.Dispose();
            Directory.Delete(folder, true);
        }

        // Customers (identity, default, Bit, index, constraint), Orders (identity, foreign key), a view and rows.
        private VistaDB5Reader Shop(int lcid = 1033)
        {
            // The page size 4, the LCID, the case-sensitivity flag false and the description
            // "shop" come back from the reader and appear in the script's CREATE DATABASE line.
            db = dda.CreateDatabase(Path.Combine(folder, "shop.vdb5"), null, 4, lcid, false, "shop");
            IVistaDBTableSchema customers = db.NewTable("Customers");
            customers.AddColumn("ID", VistaDBType.Int, 0, 0);
            // The caption "Number" shows up in the script as CAPTION 'Number' on the ID column.
            customers.DefineColumnAttributes("ID", false, false, false, false, "Number", null);
            // Seed 1 and step 1 give the two customers the IDs 1 and 2, and the script writes them
            // as IDENTITY(1, 1).
            customers.DefineIdentity("ID", "1", "1");
            customers.AddColumn("Name", VistaDBType.NVarChar, 50, 0);
            customers.AddColumn("City", VistaDBType.NVarChar, 30, 0);
            // O'Brien's insert omits City and gets 'Oslo'. Vio's insert gives an explicit NULL,
            // which stays NULL in the data script.
            customers.DefineDefaultValue("City", "'Oslo'", false, null);
            customers.AddColumn("Active", VistaDBType.Bit, 0, 0);
            // A primary index is scripted as a CONSTRAINT inside CREATE TABLE, not as a separate
            // statement.
            customers.DefineIndex("PK_Customers", "ID", true, true);
            // A non-primary index is scripted after the table as CREATE INDEX, keeping its DESC
            // order.
            customers.DefineIndex("IX_Name", "Name DESC", false, false);
            // Scripted inside the table as CHECK (Name <> '') ON INSERT ON UPDATE.
            customers.DefineConstraint("CK_Name", "Name <> ''", null, true, true, false);
            // CreateTable returns an open table that is disposed at once, because only the schema
            // is needed.
            db.CreateTable(customers, false, false).Dispose();
            IVistaDBTableSchema orders = db.NewTable("Orders");
            orders.AddColumn("ID", VistaDBType.Int, 0, 0);
            // Seed 100 and step 10 give the only order the ID 100, as
            // DataValuesBecomeLiteralsOfTheDatabaseCulture expects.
            orders.DefineIdentity("ID", "100", "10");
            orders.AddColumn("CustomerID", VistaDBType.Int, 0, 0);
            orders.AddColumn("Amount", VistaDBType.Money, 0, 0);
            orders.AddColumn("Picture", VistaDBType.Image, 0, 0);
            orders.DefineIndex("PK_Orders", "ID", true, true);
            // The engine also adds an index for this key. The reader leaves that index out, so
            // Orders reports one index. The script writes these rules as ON UPDATE CASCADE ON
            // DELETE NO ACTION.
            orders.DefineForeignKey("FK_Customer", "CustomerID", "Customers", VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.None, null);
            db.CreateTable(orders, false, false).Dispose();
            // The statements run in order, so customer 1 exists before the order that refers to
            // it. The view comes last because it selects from Orders.
            using (VistaDBConnection connection = new VistaDBConnection(db))
                foreach (string sql in new[]
                {
                    "INSERT INTO Customers (Name, Active) VALUES ('O''Brien', 1)",
                    "INSERT INTO Customers (Name, City, Active) VALUES ('Vio', NULL, 0)",
                    "INSERT INTO Orders (CustomerID, Amount, Picture) VALUES (1, 12.5, X'01FF')",
                    "CREATE VIEW [Big] DESCRIPTION [big orders] AS SELECT * FROM Orders WHERE Amount > 10"
                })
                    new VistaDBCommand(sql, connection).ExecuteNonQuery();
            // db stays in the field, so tests can change the schema afterwards and Dispose can
            // close it.
            return new VistaDB5Reader(db);
        }

        private static string Script(DatabaseStructure structure, VistaDB5Reader reader, bool dataFirst = false)
        {
            // Every script targets "copy.vdb5". dataFirst is passed through unchanged.
            return structure.GenerateSQLScript("copy.vdb5", null, reader, dataFirst).Replace(Environment.NewLine, "\n");
        }

        [Fact]
        public void ReaderReadsTheDatabaseStructure()
        {
            VistaDB5Reader reader = Shop();
            DatabaseStructure structure = reader.GetDatabaseStructure();

            Assert.Equal(2, structure.TableCount);
            Assert.Equal(1033, structure.LCID);
            Assert.Equal("shop", structure.Description);
            Assert.Equal(4, structure.ClusterSize);
            // Tables come back in creation order: index 0 is Customers and index 1 is Orders.
            TableStructure orders = structure[1];
            Assert.Equal("Orders", orders.TableName);
            Assert.Equal(4, orders.Columns.Count);
            Assert.True(orders.Columns[0].Identity);
            // A column's Type holds the VistaDBType as an int.
            Assert.Equal((int)VistaDBType.Money, orders.Columns[2].Type);
            Assert.Equal(1, orders.Indexes.Count); // the engine's foreign key index is left out
            Assert.Equal(1, orders.ForeignKeys.Count);
            Assert.Equal(1, structure[0].Constraints.Count);
            Assert.Equal(1, structure.ViewCount);
            Assert.Equal("Big", structure.Views[0].Name);
            Assert.Equal(2, reader.GetTableRowCount("Customers"));
        }

        [Fact]
        public void TableReaderGivesTheCheckedValuesOfEachRecord()
        {
            VistaDB5Reader reader = Shop();
            TableStructure customers = reader.GetDatabaseStructure()[0];
            // Unchecking City, the third column, drops it from each record, leaving ID, Name and
            // Active.
            customers.Columns[2].Checked = false;

            IMigrationTableReader table = reader.OpenTable("Customers");

            // Values come back in their .NET types: Int as int, NVarChar as string and Bit as
            // bool.
            Assert.Equal(new object[] { 1, "O'Brien", true }, table.GetRecord(customers));
            Assert.Equal(new object[] { 2, "Vio", false }, table.GetRecord(customers));
            // After the last row, GetRecord returns null rather than throwing.
            Assert.Null(table.GetRecord(customers));
            // An empty table name throws ArgumentNullException, not ArgumentException.
            Assert.Throws<ArgumentNullException>(() => reader.OpenTable(""));
        }

        [Fact]
        public void ScriptCreatesTablesKeysAndViews()
        {
            VistaDB5Reader reader = Shop();
            string script = Script(reader.GetDatabaseStructure(), reader);

            // The header takes its name from the target file and its page size, LCID and
            // description from the source.
            Assert.Contains("CREATE DATABASE 'copy.vdb5', PAGE SIZE 4,\nLCID 1033, CASE SENSITIVE FALSE, DESCRIPTION 'shop';", script);
            // Columns appear in order, then the primary key and the check constraint. Every item
            // but the last ends with a comma, and the closing parenthesis follows the last item
            // directly.
            Assert.Contains("CREATE TABLE [Customers]\n(\n[ID] Int NOT NULL IDENTITY(1, 1) CAPTION 'Number',\n[Name] NVarChar(50) NULL,\n"
                + "[City] NVarChar(30) NULL DEFAULT 'Oslo',\n[Active] Bit NULL,\nCONSTRAINT [PK_Customers] PRIMARY KEY ([ID]),\n"
                + "CONSTRAINT [CK_Name] CHECK (Name <> '') ON INSERT ON UPDATE);", script);
            Assert.Contains("CREATE INDEX [IX_Name] ON [Customers] ([Name] DESC);", script);
            // Foreign keys are added to an existing table with ALTER TABLE ... ADD rather than
            // declared inside CREATE TABLE.
            Assert.Contains("ALTER TABLE [Orders]\nADD\nCONSTRAINT [FK_Customer] FOREIGN KEY ([CustomerID]) REFERENCES [Customers] ([ID]) ON UPDATE CASCADE ON DELETE NO ACTION\n;", script);
            // View checking is switched off before the views are created.
            Assert.Contains("SET CHECK VIEW OFF;\n\n\nCREATE VIEW [Big] DESCRIPTION [big orders] AS SELECT * FROM Orders WHERE Amount > 10;", script);
            // No table has MigrateData set, so the script holds no rows.
            Assert.DoesNotContain("INSERT [", script);
        }

        [Fact]
        public void ConvertMakesNamesFitForMigration()
        {
            // "1st key-x" converts to "_st key_x": the leading digit and the hyphen become
            // underscores, and the space stays.
            IndexStructure index = new IndexStructure("1st key-x", "ID", "[ID]", true, true, false, false, false);
            // After conversion the referenced "dbo.Customers" appears as [Customers] and "fk.1" as
            // [fk_1]. The rule codes 0 and 2 come out as ON UPDATE NO ACTION ON DELETE SET NULL.
            ForeignKeyStructure fk = new ForeignKeyStructure("fk.1", "dbo.Customers", "sales.Orders", "[ID]", "[CustomerID]", null, 0, 2);
            TableStructure table = new TableStructure(new ColumnStructure[0], new[] { index }, new[] { fk }, new ConstraintStructure[0], "sales.Orders", "sales", null);
            DatabaseStructure structure = new DatabaseStructure(new[] { table }, new[] { new ViewStructure("sales.Big", "SELECT 1", "big") }, 1033, false, null, 4);

            // 1044 becomes the converted structure's LCID.
            DatabaseStructure converted = structure.Convert(2, 1044);

            Assert.Equal("sales_Orders", converted[0].TableName);
            Assert.Equal("CONSTRAINT [_st key_x] PRIMARY KEY ([ID])", converted[0].Indexes[0].GenerateSQLScript(true, "sales_Orders"));
            Assert.Equal("CONSTRAINT [fk_1] FOREIGN KEY ([CustomerID]) REFERENCES [Customers] ([ID]) ON UPDATE NO ACTION ON DELETE SET NULL", converted[0].ForeignKeys[0].GenerateSQLScript(true));
            // A schema dot becomes an underscore, and a view with a description is scripted with
            // AS on its own line and CRLF line breaks.
            Assert.Equal("CREATE VIEW [sales_Big] DESCRIPTION [big]\r\nAS\r\nSELECT 1;", converted.Views[0].GenerateSqlScript());
            Assert.Equal("SELECT 1", structure.Views[0].SqlState); // the source keeps its statement for the next conversion
            // With a null description the converted view scripts as only its statement plus a
            // semicolon.
            Assert.Equal("SELECT 1;", new ViewStructure("Big", "SELECT 1", null).Convert(1).GenerateSqlScript());
            Assert.Equal(1044, converted.LCID);
        }

        [Fact]
        public void SelectionIsSavedAndLoadedBack()
        {
            VistaDB5Reader reader = Shop();
            DatabaseStructure structure = reader.GetDatabaseStructure();
            structure[0].Columns[2].Checked = false;
            structure[0].Indexes[1].Checked = false;
            structure[0].Constraints[0].Checked = false;
            structure[1].ForeignKeys[0].Checked = false;
            structure[1].Checked = false;
            structure[0].MigrateData = true;
            structure.Views[0].Checked = false;
            string file = Path.Combine(folder, "selection.xml");
            structure.Save(file, "log");

            // A freshly read structure has every flag at its default, so Load has to map the saved
            // flags onto new objects.
            DatabaseStructure loaded = reader.GetDatabaseStructure();

            Assert.True(loaded.Load(file));
            Assert.False(loaded[0].Columns[2].Checked);
            // Anything left unchanged before saving loads as checked.
            Assert.True(loaded[0].Columns[1].Checked);
            Assert.False(loaded[0].Indexes[1].Checked);
            Assert.False(loaded[0].Constraints[0].Checked);
            Assert.False(loaded[1].ForeignKeys[0].Checked);
            Assert.False(loaded[1].Checked);
            Assert.True(loaded[0].MigrateData);
            Assert.False(loaded.Views[0].Checked);

            // Replacing City with Town changes the columns of Customers, so the saved file no
            // longer matches the structure.
            IVistaDBTableSchema customers = db.TableSchema("Customers");
            customers.DropColumn("City");
            customers.AddColumn("Town", VistaDBType.NVarChar, 30, 0);
            db.AlterTable("Customers", customers);
            Assert.False(reader.GetDatabaseStructure().Load(file)); // the structure changed since saving
        }

        [Fact]
        public void SqlLiteralsAreValid()
        {
            Assert.Equal("'O''Brien'", SqlExpressions.ValidateNCharValue("O'Brien"));
            // Control characters become NChar(code) terms joined with + to the quoted parts; a tab
            // is NChar(9).
            Assert.Equal("'a'+NChar(9)+'b'", SqlExpressions.ValidateNCharValue("a\tb"));
            // A string of only a newline becomes NChar(10) with no empty quoted parts around it.
            Assert.Equal("NChar(10)", SqlExpressions.ValidateNCharValue("\n"));
            Assert.Equal("''", SqlExpressions.ValidateNCharValue(string.Empty));
            // Each byte is written as two uppercase hex digits after 0x, so 0 becomes 00.
            Assert.Equal("0x01AB00", SqlExpressions.ValidateBlobValue(new byte[] { 1, 0xAB, 0 }));
            // The German culture 1031 uses a comma as decimal separator, but the numeric literal
            // still uses a dot.
            Assert.Equal("1234.5", SqlExpressions.ValidateNumericValue(1234.5m, CultureInfo.GetCultureInfo(1031)));
            // Dates are quoted and written in the given culture's format, here day.month.year with
            // 24-hour time.
            Assert.Equal("'20.10.2005 09:25:13'", SqlExpressions.ValidateDateTimeValue(new DateTime(2005, 10, 20, 9, 25, 13), CultureInfo.GetCultureInfo(1031)));
        }

        [Fact]
        public void UncheckedObjectsAreLeftOutOfTheScript()
        {
            VistaDB5Reader reader = Shop();
            DatabaseStructure structure = reader.GetDatabaseStructure();
            structure[0].Columns[2].Checked = false;
            structure[0].Indexes[1].Checked = false;
            structure[0].Constraints[0].Checked = false;
            // Unchecking the Orders table also drops its foreign key and its rows. With the view
            // unchecked as well, nothing in the script names Orders.
            structure[1].Checked = false;
            structure.Views[0].Checked = false;

            string script = Script(structure, reader);

            Assert.DoesNotContain("[City]", script);
            Assert.DoesNotContain("IX_Name", script);
            Assert.DoesNotContain("CK_Name", script);
            Assert.DoesNotContain("Orders", script);
            Assert.DoesNotContain("VIEW", script);
            // With the check constraint removed, the primary key is the last item and has no
            // trailing comma.
            Assert.Contains("[Active] Bit NULL,\nCONSTRAINT [PK_Customers] PRIMARY KEY ([ID])\n);", script);
        }

        [Fact]
        public void CommasStandOnlyBetweenItems()
        {
            VistaDB5Reader reader = Shop();
            DatabaseStructure structure = reader.GetDatabaseStructure();
            structure[0].Columns[3].Checked = false; // the last column
            // With the primary key unchecked, the check constraint directly follows the columns.
            structure[0].Indexes[0].Checked = false;

            string script = Script(structure, reader);

            // City is now the last column and still ends with a comma, because the constraint
            // follows it.
            Assert.Contains("[City] NVarChar(30) NULL DEFAULT 'Oslo',\nCONSTRAINT [CK_Name] CHECK (Name <> '') ON INSERT ON UPDATE);", script);
            structure[0].Constraints[0].Checked = false;
            // With the constraint unchecked too, City ends the list and loses its comma.
            Assert.Contains("[City] NVarChar(30) NULL DEFAULT 'Oslo'\n);", Script(structure, reader));
        }

        [Fact]
        public void IdentityInsertSurroundsTheData()
        {
            VistaDB5Reader reader = Shop();
            DatabaseStructure structure = reader.GetDatabaseStructure();
            // Rows are scripted for both tables.
            structure[0].MigrateData = structure[1].MigrateData = true;

            string script = Script(structure, reader);

            // The identity column is listed explicitly, and IDENTITY_INSERT is switched on around
            // the rows. City's default 'Oslo' is written as a value, and Bit is written as 1 or 0.
            Assert.Contains("SET IDENTITY_INSERT [Customers] ON;\nINSERT [Customers] ([ID],[Name],[City],[Active]) VALUES (1,'O''Brien','Oslo',1);\n"
                + "INSERT [Customers] ([ID],[Name],[City],[Active]) VALUES (2,'Vio',NULL,0);\nSET IDENTITY_INSERT [Customers] OFF;", script);

            // data first: identity columns and keys come after the rows
            script = Script(structure, reader, true);
            // With dataFirst the rows of Orders follow its CREATE TABLE but come before the
            // primary key and before the ALTER COLUMN that restates the identity.
            int rows = script.IndexOf("INSERT [Orders]");
            Assert.True(rows > script.IndexOf("CREATE TABLE [Orders]\n(\n[ID] Int NULL IDENTITY(100, 10),\n[CustomerID] Int NULL,\n[Amount] Money NULL,\n[Picture] Image NULL\n);"));
            Assert.True(rows < script.IndexOf("ALTER TABLE [Orders]\nADD\nCONSTRAINT [PK_Orders] PRIMARY KEY ([ID]);"));
            Assert.True(rows < script.IndexOf("ALTER TABLE [Orders]\nALTER COLUMN [ID] Int NULL IDENTITY(100, 10);"));
            structure[0].Indexes[0].Checked = false; // a primary key unchecked after a script is left out of the next
            // With the primary key out, the check constraint is still added after the data by
            // ALTER TABLE ... ADD.
            Assert.Contains("ALTER TABLE [Customers]\nADD\nCONSTRAINT [CK_Name]", Script(structure, reader, true));

            // Once the identity column is unchecked, Orders gets no IDENTITY_INSERT and its insert
            // has no column list: only three values, for CustomerID, Amount and Picture.
            structure[1].Columns[0].Checked = false;
            script = Script(structure, reader);
            Assert.DoesNotContain("SET IDENTITY_INSERT [Orders]", script);
            Assert.Contains("INSERT [Orders]  VALUES (1,12.5,0x01FF);", script);
        }

        [Fact]
        public void DataValuesBecomeLiteralsOfTheDatabaseCulture()
        {
            // The German LCID 1031 sets the database culture used for the data literals.
            VistaDB5Reader reader = Shop(1031);
            using (VistaDBConnection connection = new VistaDBConnection(db))
                new VistaDBCommand("UPDATE Orders SET Amount = 1234.5", connection).ExecuteNonQuery();
            DatabaseStructure structure = reader.GetDatabaseStructure();
            structure[1].MigrateData = true;

            // 100 is the order's identity, and the amount keeps a dot despite the German culture.
            Assert.Contains("VALUES (100,1,1234.5,0x01FF);", Script(structure, reader));
        }
    }
}
