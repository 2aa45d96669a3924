using System.Collections.Generic;
using System.IO;
using VelsaRen.BackupUtility.ViewModels;
using VelsaRen.BackupUtility.ViewModels.Helpers;
using Xunit;

namespace VelsaRen.BackupUtility.Tests
{
    [Collection("Stand-in server")]
    public class JobTests
    {
        [Fact]
        public void Start_ComesUpOnTheSelectionPageWithTheConfiguredDatabasesAndTheServerVersion()
        {
            var app = new ApplicationVm();

            Assert.IsType<JobSelectionVm>(app.CurrentPageViewModel);
            Assert.Equal(new List<string> { "VelsaRen", "VelsaRenTest" }, PageVm.TopSectionSubVm.AvailableDbs);
            Assert.Equal("VelsaRen", PageVm.TopSectionSubVm.SelectedDb);
            Assert.Equal("SQL2017 Express Edition (64-bit)", PageVm.TopSectionSubVm.SelectedDbVersion);
        }
    }
}
