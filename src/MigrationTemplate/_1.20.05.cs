/*
 * Migration 5 adds Main_Directories_Users, which links a user id to a typed directory path with an
 * active flag and a creation date; Down drops the table.
 */
using System;
using FluentMigrator;
using Media.Migrator.Properties;

namespace MigrationTemplate.Release1_20.Step05
{
    [Migration(5)]
    public class MainDirectoriesUserMigration : Migration
    {
        public override void Down()
        {
            Delete.Table("Main_Directories_Users");
        }

        public override void Up()
        {
            // Every column besides the identity Id is NOT NULL, so each insert must supply UserId,
            // Type, Directory, IsActive and CreatedDate.
            Create.Table("Main_Directories_Users")
                .WithColumn("Id").AsInt32().Identity().PrimaryKey()
                .WithColumn("UserId").AsCustom("VARCHAR(50)").NotNullable()
                .WithColumn("Type").AsCustom("VARCHAR(20)").NotNullable()
                .WithColumn("Directory").AsCustom("VARCHAR(MAX)").NotNullable()
                .WithColumn("IsActive").AsBoolean().NotNullable()
                .WithColumn("CreatedDate").AsDateTime().NotNullable();
        }
    }
}
