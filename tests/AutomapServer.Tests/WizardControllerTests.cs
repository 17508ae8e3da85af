/*
 * Checks the setup wizard's page navigation and its mapping of DAW names to guide folders.
 * ControllerWith builds a controller from a short list of pages that carry only flags. Each test
 * drives the controller with Continue and Back and uses Assert.Same to check that the page
 * returned is the expected instance. The theory checks that RedirectRTFDAWID turns DAW names into
 * folder names.
 */
using System.Collections.Generic;
using AutomapServerGUI.SetupWizard;
using Xunit;

namespace AutomapServer.Tests
{
    /// <summary>
    /// Pages are built without panels: the navigation reads only their flags.
    /// </summary>
    public class WizardControllerTests
    {
        /// <summary>
        /// Puts the pages into Pages in the order given. The tests assume that a new controller
        /// starts on the first of them.
        /// </summary>
        private static WizardController ControllerWith(params WizardPage[] Pages)
        {
            WizardController Controller = new WizardController();
            Controller.Pages = new List<WizardPage>(Pages);
            return Controller;
        }

        [Fact]
        public void ContinuePastTheLastPageStaysOnIt()
        {
            WizardPage Restart = new WizardPage();
            WizardPage Finish = new WizardPage { IsFinish = true };
            WizardController Controller = ControllerWith(Restart, Finish);

            // The first Continue moves from Restart to Finish. The second starts on a page marked
            // IsFinish, so it must return Finish again, and GetCurrentPage confirms the controller
            // stayed there.
            Assert.Same(Finish, Controller.Continue());
            Assert.Same(Finish, Controller.Continue());
            Assert.Same(Finish, Controller.GetCurrentPage());
        }

        [Fact]
        public void BackOnABackSkipPageMovesPastThePageAfterIt()
        {
            WizardPage Query = new WizardPage { IsBackSkip = true };
            WizardPage Enabling = new WizardPage { IgnoreOnBack = true };
            WizardPage Guide = new WizardPage();
            WizardController Controller = ControllerWith(Query, Enabling, Guide);

            // Back from Query, which is marked IsBackSkip, must return Guide, two pages on,
            // passing over Enabling.
            Assert.Same(Guide, Controller.Back());
        }

        [Fact]
        public void BackThatLandsOnAnIgnoreOnBackPageStepsBackAgain()
        {
            WizardPage Query = new WizardPage { IsBackSkip = true };
            WizardPage Enabling = new WizardPage { IgnoreOnBack = true };
            WizardPage Guide = new WizardPage();
            WizardController Controller = ControllerWith(Query, Enabling, Guide);
            // Two Continues reach Guide. Back then lands on Enabling, which is marked
            // IgnoreOnBack, so it must step back once more to Query.
            Controller.Continue();
            Controller.Continue();

            Assert.Same(Query, Controller.Back());
        }

        [Theory]
        [InlineData("Live 10", "Live")]
        [InlineData("Nuendo 8", "Nuendo 8")]
        [InlineData("Cubase 9.5", "Cubase 10")]
        [InlineData("Cubase 9", "Cubase 6")]
        [InlineData("REAPER", "Reaper")]
        [InlineData("Pro Tools 12", "Pro Tools 11+")]
        [InlineData("Pro Tools", "Pro Tools")]
        [InlineData("Reason", "Reason")]
        public void RedirectRTFDAWIDGivesTheGuideFolder(string DAWID, string Expected)
        {
            // Each row pairs a DAW name with the folder expected back. For example, Cubase 9.5
            // gives Cubase 10 but Cubase 9 gives Cubase 6, while Nuendo 8, Pro Tools and Reason
            // come back unchanged.
            Assert.Equal(Expected, WizardController.RedirectRTFDAWID(DAWID));
        }
    }
}
