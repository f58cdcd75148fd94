/*
 * Runs FluentMigrator as an MSBuild task: it loads the assembly at Target, registers a SQL Server
 * runner on Connection that scans that assembly for migrations, and applies them. Runner logging
 * goes through an announcer that writes each message into MSBuild's log. Any exception is logged
 * as a build error and makes the task fail.
 */
using System;
using System.IO;
using System.Runtime.Loader;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Announcers;
using FluentMigrator.Runner.Logging;
using FluentMigrator.Runner.Processors;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Infrastructure;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MSBuildUtilityTask = Microsoft.Build.Utilities.Task;

// FluentMigrator marks its announcers obsolete; the task still reports through one into MSBuild's log.
#pragma warning disable CS0612, CS0618

namespace FluentMigrator.MSBuild
{
    public class Migrate : MSBuildUtilityTask
    {
        public Migrate() { }

        [Required]
        public string Target { get; set; }

        public string Connection { get; set; }

        public override bool Execute()
        {
            try
            {
                // Loading into this task's own load context lets the migration types resolve
                // alongside the task's assemblies; GetFullPath resolves a relative Target against
                // the current directory.
                var migrations = AssemblyLoadContext.GetLoadContext(typeof(Migrate).Assembly)
                    .LoadFromAssemblyPath(Path.GetFullPath(Target));
                // ShowSql makes the generated SQL appear in the build log as well.
                var announcer = new TextWriterAnnouncer(AnnounceMessage) { ShowSql = true };
                // Disposing the provider at the end of the using block disposes the runner
                // services it built.
                using (var services = new ServiceCollection()
                    .AddFluentMigratorCore()
                    .ConfigureRunner(runner => runner
                        .AddSqlServer()
                        .WithGlobalConnectionString(Connection)
                        .ScanIn(migrations).For.Migrations())
                    .AddLogging(logging => logging.AddProvider(new AnnouncerLoggerProvider(announcer)))
                    .BuildServiceProvider(false))
                {
                    // MigrateUp applies every migration not yet recorded as applied.
                    services.GetRequiredService<IMigrationRunner>().MigrateUp();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Load, configuration and migration failures all end here, and returning false
                // fails the build.
                Log.LogErrorFromException(ex);
                return false;
            }
        }

        void AnnounceMessage(string msg)
        {
            Log.LogCommandLine(MessageImportance.Normal, msg);
        }

        private class AnnouncerLoggerProvider : ILoggerProvider
        {
            private readonly IAnnouncer announcer;

            public AnnouncerLoggerProvider(IAnnouncer announcer)
            {
                this.announcer = announcer;
            }

            public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
            {
                // The category is ignored, so every category gets a new logger over the same
                // shared announcer.
                return new AnnouncerFluentMigratorLogger(announcer);
            }

            /// <summary>
            /// Nothing to release, since the announcer is not owned here.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
