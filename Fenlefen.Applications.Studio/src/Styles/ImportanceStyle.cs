/*
 * Shows each pixel's scene importance as a grayscale image. Each pixel's element ID picks a value
 * from the scene traits, and the value is scaled to a byte.
 */
using Tao.OpenGl;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;

namespace Fenlefen.Applications.Studio.Styles {
    internal class ImportanceStyle : ArtisticStyle {

        private SceneTraits sceneTraits;

        public ImportanceStyle(SceneTraits sceneTraits) {
            this.sceneTraits = sceneTraits;
        }

        public override bool NeedsElementIDs {
            get {
                return true;
            }
        }

        protected override void DrawStyle() {
            // A new buffer is allocated on every draw.
            byte[,] importance = new byte[height, width];
            for (int i = 0; i < height; i++) {
                for (int j = 0; j < width; j++) {
                    int elInd = refImg.GetElementID(j, i);
                    // Element ID -1 means no element covers the pixel, so the background
                    // importance is used.
                    if (elInd == -1) {
                        importance[i, j] = (byte)(sceneTraits.BackgroundImportance * 255);
                    }
                    else {
                        // The importance is multiplied by 255 and the fraction is dropped. For
                        // example, 0.5 gives 127.5, which becomes 127.
                        importance[i, j] = (byte)(sceneTraits.Importances[elInd] * 255);
                    }
                }
            }
            Gl.glDrawPixels(width, height, Gl.GL_LUMINANCE, Gl.GL_UNSIGNED_BYTE, importance);
        }
    }
}
