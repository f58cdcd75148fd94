/*
 * Migration 3 creates the Setup_WizardInfo table, whose rows hold tab titles, a step number and
 * step titles and text; Down drops that table again.
 */
using System;
using FluentMigrator;
using Media.Migrator.Properties;

namespace MigrationTemplate.Release1_20.Step03
{
    [Migration(3)]
    public class SetupWizardInfoMigration : Migration
    {
        public override void Down()
        {
            // Dropping the table also discards any rows inserted since Up ran.
            Delete.Table("Setup_WizardInfo");
        }

        public override void Up()
        {
            // Id is an identity primary key; TabTitle, StepNumber and StepMainTitle are the only
            // required columns, and StepMainInformation uses VARCHAR(MAX) for text of any length.
            Create.Table("Setup_WizardInfo")
                .WithColumn("Id").AsInt32().Identity().PrimaryKey()
                .WithColumn("TabTitle").AsCustom("VARCHAR(50)").NotNullable()
                .WithColumn("TabSubTitle").AsCustom("VARCHAR(50)").Nullable()
                .WithColumn("StepNumber").AsInt32().NotNullable()
                .WithColumn("StepTitle").AsCustom("VARCHAR(50)").Nullable()
                .WithColumn("StepSubTitle").AsCustom("VARCHAR(50)").Nullable()
                .WithColumn("StepSubInformation").AsCustom("VARCHAR(150)").Nullable()
                .WithColumn("StepMainTitle").AsCustom("VARCHAR(50)").NotNullable()
                .WithColumn("StepMainInformation").AsCustom("VARCHAR(MAX)").Nullable();

        }
    }
}
