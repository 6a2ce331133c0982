/*
 * Checks that the camera projection blends to the off-axis matrix on the S2M screen and back again
 * on Review, and that a result screenshot lands in the album folder under the data path only when
 * autosave is on.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace LaserDialsTests
{
    public class CameraAndScreenshotTests
    {
        /// <summary>
        /// All sixteen entries are compared to four decimal places, so float rounding in the blend
        /// does not fail the check.
        /// </summary>
        static void AssertSame(Matrix4x4 expected, Matrix4x4 actual)
        {
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    Assert.Equal(expected[row, column], actual[row, column], 4);
                }
            }
        }

        [Fact]
        public void S2MBlendsToTheOffAxisProjectionAndReviewBlendsBack()
        {
            App app = App.Connected();
            Matrix4x4 standard = Camera.main.projectionMatrix;
            Matrix4x4 offAxis = Camera.main.GetComponent<OffAxisProjection>().GetCameraProjectionMatrix(app.Player.Model.distanceS2MScreen.CameraPosition);
            // The two [0,2] entries must differ, or the blend checks below could pass without the
            // projection changing at all.
            Assert.NotEqual(standard[0, 2], offAxis[0, 2]);

            app.Run("tap StartMeasurementOnClick", "wait 6");
            AssertSame(offAxis, Camera.main.projectionMatrix);

            app.Run("tap ReturnToReview", "wait 2");
            AssertSame(standard, Camera.main.projectionMatrix);
        }

        [Fact]
        public void AutosaveWritesTheResultScreenshot()
        {
            App app = App.AtReview();
            app.Run("tap SettingsMenuOnClick", "tap AutosaveClicked", "tap CloseSettings", "wait 1");
            string printed = app.ReadDials("0 0", "0 0", "0 0") + app.Run("wait 2");

            // The expected name is today's date as yyyyMMdd, the machine name PUMP7 and 1.
            string name = DateTime.Now.ToString("yyyyMMdd") + "_PUMP7_1.png";
            string path = Path.Combine(app.DataPath, Model.ALBUM_NAME, name);
            Assert.Contains("saved: " + path, printed);
            Assert.True(File.Exists(path));
            Assert.Equal(name, app.Show().Label("filenameLabel"));
        }

        [Fact]
        public void WithoutAutosaveNothingIsWritten()
        {
            App app = App.AtReview();
            string printed = app.ReadDials("0.001 0", "0 0", "0 0") + app.Run("wait 2");
            Assert.Contains("screen: Result", printed);
            // Result is still reached, but nothing is saved: there is no saved line, no filename
            // label and no album folder.
            Assert.DoesNotContain("saved:", printed);
            Shown result = app.Show();
            Assert.Null(result.Label("filenameLabel"));
            // a horizontal angle of -0.001/968 rounds to zero: shown without a sign of its own
            Assert.Equal("+0.00", result.Label("angleHorizontalLabel"));
            Assert.False(Directory.Exists(Path.Combine(app.DataPath, Model.ALBUM_NAME)));
        }
    }
}
