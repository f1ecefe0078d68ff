/*
 * Tests the DB and entity helpers of Common. The constructor stops every test early when
 * BLACKBOX_MYSQL is unset, then drops and rebuilds both tables and fills bb_seed with two rows.
 * Each database test copies seed rows into bb_item through DB calls and reads them back, often
 * through Items, which gives FillDataTable a fresh adapter and connection. The entity test needs
 * no data: it checks the built connection string and copying between Item and ItemEntity, where
 * only the members marked [EdmScalarProperty] take part.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using Common;
using MySql.Data.MySqlClient;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs against the MariaDB server named by the BLACKBOX_MYSQL connection string; each test
    /// starts from an empty bb_item table and a bb_seed table of two rows.
    /// </summary>
    public class DbTests
    {
        private readonly string connectionString = Environment.GetEnvironmentVariable("BLACKBOX_MYSQL");

        public class Item
        {
            public int id { get; set; }
            public string name { get; set; }
            public string note { get; set; }
        }

        /// <summary>
        /// note has no [EdmScalarProperty], so the helpers never copy it.
        /// </summary>
        public class ItemEntity : EntityObject
        {
            [EdmScalarProperty]
            public int id { get; set; }

            [EdmScalarProperty]
            public string name { get; set; }

            public string note { get; set; }
        }

        /// <summary>
        /// Only the type's name matters here: EntityConnectionString builds its metadata paths from
        /// it.
        /// </summary>
        public class ShopContext : ObjectContext
        {
            public ShopContext(string connectionString)
                : base(connectionString)
            {
            }
        }

        public DbTests()
        {
            Assert.False(string.IsNullOrEmpty(connectionString), "BLACKBOX_MYSQL is not set");
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                // The tables are dropped first so rows from an earlier run cannot remain. InnoDB
                // tables support transactions, which the rollback test depends on.
                foreach (string sql in new[] {
                    "DROP TABLE IF EXISTS bb_item, bb_seed",
                    "CREATE TABLE bb_item (id INT PRIMARY KEY, name VARCHAR(50)) ENGINE=InnoDB",
                    "CREATE TABLE bb_seed (id INT PRIMARY KEY, name VARCHAR(50)) ENGINE=InnoDB" })
                {
                    new MySqlCommand(sql, connection).ExecuteNonQuery();
                }
                // One command is reused for both rows. The placeholder values only create the
                // parameters and are overwritten before each insert.
                MySqlCommand insert = new MySqlCommand("INSERT INTO bb_seed (id, name) VALUES (@id, @name)", connection);
                insert.Parameters.AddWithValue("@id", 0);
                insert.Parameters.AddWithValue("@name", "");
                foreach (var row in new[] { Tuple.Create(1, "one"), Tuple.Create(2, "two") })
                {
                    insert.Parameters["@id"].Value = row.Item1;
                    insert.Parameters["@name"].Value = row.Item2;
                    insert.ExecuteNonQuery();
                }
            }
        }

        private DataTable Items()
        {
            DataTable table = new DataTable();
            DB.FillDataTable(table, "SELECT id, name FROM bb_item ORDER BY id", new MySqlDataAdapter(), new MySqlConnection(connectionString));
            return table;
        }

        [Fact]
        public void ExcuteSQLFillDataTableAndGetFirst()
        {
            MySqlConnection connection = new MySqlConnection(connectionString);
            // ExcuteSQL returns the affected row count, 2, and leaves the connection closed. A
            // failing statement throws and also leaves it closed.
            Assert.Equal(2, DB.ExcuteSQL("INSERT INTO bb_item SELECT * FROM bb_seed", connection));
            Assert.Equal(ConnectionState.Closed, connection.State);
            Assert.Throws<MySqlException>(() => DB.ExcuteSQL("INSERT INTO bb_missing SELECT * FROM bb_seed", connection));
            Assert.Equal(ConnectionState.Closed, connection.State);

            DataTable table = new DataTable();
            MySqlDataAdapter adapter = new MySqlDataAdapter();
            // Filling the same table twice still leaves two rows, so a fill replaces earlier rows
            // rather than adding to them.
            Assert.Equal(2, DB.FillDataTable(table, "SELECT id, name FROM bb_item ORDER BY id", adapter, connection));
            Assert.Equal(2, DB.FillDataTable(table, "SELECT id, name FROM bb_item ORDER BY id", adapter, connection));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("one", table.Rows[0]["name"]);

            // GetFirst returns the first row of the result: "two" under descending order. It
            // returns null when no row matches, as with ids above the seed maximum.
            Assert.Equal("two", DB.GetFirst<DataRow>(table, "SELECT id, name FROM bb_item ORDER BY id DESC", adapter, connection)["name"]);
            Assert.Null(DB.GetFirst<DataRow>(table, "SELECT id, name FROM bb_item WHERE id > (SELECT MAX(id) FROM bb_seed)", adapter, connection));
        }

        [Fact]
        public void ExcuteSQLsCommitsEveryStatement()
        {
            // The statements run in order, so the UPDATE sees the rows the INSERT just added.
            DB.ExcuteSQLs(new List<string> { "INSERT INTO bb_item SELECT * FROM bb_seed", "UPDATE bb_item SET name = UPPER(name)" }, new MySqlConnection(connectionString));

            DataTable table = Items();
            Assert.Equal(new object[] { "ONE", "TWO" }, new[] { table.Rows[0]["name"], table.Rows[1]["name"] });
        }

        [Fact]
        public void ExcuteSQLsRollsBackOnAFailingStatement()
        {
            MySqlConnection connection = new MySqlConnection(connectionString);
            // The second statement fails on a missing table. The assertions below show the first
            // insert rolled back, leaving 0 rows, and the connection closed.
            Assert.Throws<MySqlException>(() => DB.ExcuteSQLs(new List<string> { "INSERT INTO bb_item SELECT * FROM bb_seed", "INSERT INTO bb_missing SELECT * FROM bb_seed" }, connection));

            Assert.Equal(ConnectionState.Closed, connection.State);
            Assert.Equal(0, Items().Rows.Count);
        }

        [Fact]
        public void EntityHelpersCopyScalarProperties()
        {
            // The metadata paths are built from the context type's name, and the given connection
            // string is wrapped in quotes.
            Assert.Equal("metadata=res://*/ShopContext.csdl|res://*/ShopContext.ssdl|res://*/ShopContext.msl;provider=MySql.Data.MySqlClient;provider connection string=\"server=db\"",
                DB.EntityConnectionString<ShopContext>("server=db"));

            ItemEntity entity = new ItemEntity();
            // ToEntity copies only scalar-marked properties, so note stays null.
            Data.ToEntity(new Item { id = 3, name = "three", note = "kept out" }, entity);
            Assert.Equal(3, entity.id);
            Assert.Equal("three", entity.name);
            Assert.Null(entity.note);

            entity.note = "not scalar";
            // Copying back from an entity also skips note. A null entity converts to null.
            Item item = DB.Convert<Item>(entity);
            Assert.Equal(3, item.id);
            Assert.Equal("three", item.name);
            Assert.Null(item.note);
            Item target = new Item();
            Data.FromEntity(entity, target);
            Assert.Equal("three", target.name);
            Assert.Null(DB.Convert<Item>((EntityObject)null));

            // The table gets one column per scalar property, only id and name, and one row per
            // entity.
            DataTable table = DB.Convert(new List<EntityObject> { entity, new ItemEntity { id = 4, name = "four" } });
            Assert.Equal(new[] { "id", "name" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
            Assert.Equal(2, table.Columns.Count);
            Assert.Equal(4, table.Rows[1]["id"]);

            // The first type argument is the type created and the second is the source item type.
            List<ItemEntity> copies = DB.Convert<ItemEntity, Item>(new List<Item> { item });
            Assert.Equal("three", copies[0].name);
        }
    }
}
