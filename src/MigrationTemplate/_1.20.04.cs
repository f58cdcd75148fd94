/*
 * Migration 4 rebuilds TvShow_Directories with user, type and creation-date columns and removes
 * FileLocation from TvShow_Episodes; Down restores the older three-column directory table and
 * re-adds FileLocation as nullable.
 */
using System;
using FluentMigrator;
using Media.Migrator.Properties;

namespace MigrationTemplate.Release1_20.Step04
{
    [Migration(4)]
    public class TvShowDirectoriesMigration : Migration
    {
        public override void Down()
        {
            // The column comes back nullable and empty, so file locations removed by Up are not
            // recovered.
            Create.Column("FileLocation").OnTable("TvShow_Episodes").AsCustom("VARCHAR(MAX)").Nullable();
            Delete.Table("TvShow_Directories");
            Create.Table("TvShow_Directories")
              .WithColumn("Id").AsInt32().Identity().PrimaryKey()
              .WithColumn("TypeId").AsInt32().NotNullable()
              .WithColumn("Location").AsCustom("VARCHAR(MAX)").NotNullable();
        }

        public override void Up()
        {
            // Dropping instead of altering loses every existing directory row, so the new NOT NULL
            // columns can be added to an empty table without defaults.
            Delete.Table("TvShow_Directories");
            Create.Table("TvShow_Directories")
                .WithColumn("Id").AsInt32().Identity().PrimaryKey()
                .WithColumn("UserId").AsCustom("VARCHAR(50)").NotNullable()
                .WithColumn("Type").AsCustom("VARCHAR(25)").NotNullable()
                .WithColumn("TypeId").AsInt32().NotNullable()
                .WithColumn("Location").AsCustom("VARCHAR(MAX)").NotNullable()
                .WithColumn("CreatedDate").AsDateTime().NotNullable();

            // The FileLocation column and all its values are discarded.
            Delete.Column("FileLocation").FromTable("TvShow_Episodes");
        }
    }
}
