/*
 * Applies migration 2 by executing the SQL text of resource m2_1; Down throws, so this step is
 * one-way.
 */
using System;
using FluentMigrator;
using Media.Migrator.Properties;

namespace MigrationTemplate.Release1_20.Step02
{
    [Migration(2)]
    public class SqlResourceScriptMigration : Migration
    {
        public override void Down()
        {
            throw new NotSupportedException("This migration cannot be rolled back.");
        }

        public override void Up()
        {
            Execute.Sql(SqlResource.m2_1);
        }
    }
}
