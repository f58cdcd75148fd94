/*
 * Checks a migration project at two levels. Two tests run "dotnet msbuild migrate.proj" as a child
 * process and check its exit code and normal-verbosity output. A third builds a FluentMigrator
 * runner in-process with no connection string and captures the SQL it generates. RunMigrate finds
 * the project by walking up from the test output directory, and AssertInOrder checks that expected
 * fragments appear in sequence. The in-process test sets StartVersion before the runner is
 * resolved, so that migrations 1 to 5 count as applied.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Runner.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MigrationTemplate.Release1_20.Step01;
using MigrationTemplate.Release1_20.Step02;
using Xunit;

namespace BackEnd.Tests
{
    public class MigrateTests
    {
        [Fact]
        public void MigrateUpWithoutConnectionLogsEachMigrationsSql()
        {
            // Called without arguments, so no Connection property is passed; the build is expected
            // to succeed and to log each migration's SQL.
            var (exitCode, log) = RunMigrate();

            Assert.Equal(0, exitCode);
            // The version 4 fragment for the new TvShow_Directories includes UserId, which tells
            // it apart from the table the rollback test re-creates with TypeId.
            AssertInOrder(log,
                "1: InitialSqlScriptMigration migrating",
                "CREATE TABLE [dbo].[TvShow_Directories] (",
                "2: SqlResourceScriptMigration migrating",
                "CREATE TABLE [dbo].[TvShow_Episodes] (",
                "3: SetupWizardInfoMigration migrating",
                "CREATE TABLE [dbo].[Setup_WizardInfo]",
                "4: TvShowDirectoriesMigration migrating",
                "DROP TABLE [dbo].[TvShow_Directories]",
                "CREATE TABLE [dbo].[TvShow_Directories] ([Id] INT NOT NULL IDENTITY(1,1), [UserId]",
                "ALTER TABLE [dbo].[TvShow_Episodes] DROP COLUMN [FileLocation]",
                "5: MainDirectoriesUserMigration migrating",
                "CREATE TABLE [dbo].[Main_Directories_Users]",
                "5: MainDirectoriesUserMigration migrated");
        }

        [Fact]
        public void MigrateWithUnreachableServerFailsWithConnectionError()
        {
            // Binding to port 0 lets the OS choose a free port. Stopping the listener leaves
            // nothing listening there, so the connection attempt is refused rather than reaching a
            // real server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Connect Timeout=2 limits the failed attempt to about two seconds.
            var (exitCode, log) = RunMigrate($"-p:Connection=\"Server=127.0.0.1,{port};Connect Timeout=2\"");

            Assert.NotEqual(0, exitCode);
            Assert.Contains("error : Failed to establish database connection", log);
            Assert.Contains("Could not open a connection to SQL Server", log);
        }

        [Fact]
        public void RollbackUndoesMigrations3To5AndRefuses1And2()
        {
            var sql = new StringWriter();
            using (var services = new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(runner => runner
                    .AddSqlServer()
                    .ScanIn(typeof(InitialSqlScriptMigration).Assembly).For.Migrations())
                // the connectionless version loader counts every version below StartVersion as applied
                .Configure<RunnerOptions>(options => options.StartVersion = 6)
                .AddLogging(logging => logging.AddProvider(
                    new SqlScriptFluentMigratorLoggerProvider(sql, new SqlScriptFluentMigratorLoggerOptions(), false)))
                .BuildServiceProvider(false))
            {
                var migrationRunner = services.GetRequiredService<IMigrationRunner>();
                // Runs Down for each applied version above 2, newest first (5, 4, 3), and leaves
                // versions 1 and 2 in place.
                migrationRunner.MigrateDown(2);

                AssertInOrder(sql.ToString(),
                    "DROP TABLE [dbo].[Main_Directories_Users]",
                    "ALTER TABLE [dbo].[TvShow_Episodes] ADD [FileLocation] VARCHAR(MAX)",
                    "DROP TABLE [dbo].[TvShow_Directories]",
                    "CREATE TABLE [dbo].[TvShow_Directories] ([Id] INT NOT NULL IDENTITY(1,1), [TypeId] INT NOT NULL, [Location] VARCHAR(MAX) NOT NULL,",
                    "DROP TABLE [dbo].[Setup_WizardInfo]");
                // MigrateDown(2) never reaches versions 2 and 1, so each one is run down directly
                // and must throw.
                foreach (var migration in new FluentMigrator.IMigration[] { new SqlResourceScriptMigration(), new InitialSqlScriptMigration() })
                {
                    var error = Assert.Throws<NotSupportedException>(() => migrationRunner.Down(migration));
                    Assert.Equal("This migration cannot be rolled back.", error.Message);
                }
            }
        }

        private static (int, string) RunMigrate(params string[] arguments)
        {
            var root = AppContext.BaseDirectory;
            // Path.GetDirectoryName returns null above the filesystem root, so if migrate.proj is
            // never found the loop ends with an exception from Path.Combine.
            while (!File.Exists(Path.Combine(root, "migrate.proj")))
            {
                root = Path.GetDirectoryName(root);
            }
            // Only standard output is redirected, and the error lines the tests check are read
            // from it.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = root, RedirectStandardOutput = true };
            start.ArgumentList.Add("msbuild");
            start.ArgumentList.Add("migrate.proj");
            start.ArgumentList.Add("-v:n");
            foreach (var argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            using (var process = Process.Start(start))
            {
                // Reading to the end before WaitForExit prevents a deadlock when the child fills
                // the output pipe.
                var log = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, log);
            }
        }

        private static void AssertInOrder(string log, params string[] parts)
        {
            var at = 0;
            foreach (var part in parts)
            {
                // Each search starts just past the previous match, so repeated fragments must be
                // separate occurrences. For "ab ab" with parts "ab","ab", the first match is at 0,
                // at becomes 2, and the second is found at 3.
                at = log.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(at >= 0, $"Not found in order: {part}\n{log}");
                at += part.Length;
            }
        }
    }
}
