/*
 * Runs the SQL text held in resource m1_1 as migration 1; Down always throws, so this step cannot
 * be rolled back.
 */
using System;
using FluentMigrator;
using Media.Migrator.Properties;

namespace MigrationTemplate.Release1_20.Step01
{
    [Migration(1)]
    public class InitialSqlScriptMigration : Migration
    {
        public override void Down()
        {
            throw new NotSupportedException("This migration cannot be rolled back.");
        }

        public override void Up()
        {
            Execute.Sql(SqlResource.m1_1);
        }
    }
}
