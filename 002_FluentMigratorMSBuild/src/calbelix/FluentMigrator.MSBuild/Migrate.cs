using FluentMigrator.Runner;
using FluentMigrator.Runner.Announcers;
using FluentMigrator.Runner.Processors;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Infrastructure;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using MSBuildUtilityTask = Microsoft.Build.Utilities.Task;

namespace FluentMigrator.MSBuild
{
    public class Migrate : MSBuildUtilityTask
    {
        public Migrate() { }

        void AnnounceMessage(string msg)
        {
            Log.LogCommandLine(MessageImportance.Normal, msg);
        }
    }
}
