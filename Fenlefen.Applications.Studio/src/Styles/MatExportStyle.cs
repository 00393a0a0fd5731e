/*
 * Writes the current reference buffers to a MATLAB MAT file once, whenever the config control's
 * Export flag is set. DrawStyle copies each pixel's color, depth, normal and element ID into ten
 * height-by-width matrices. It adds each pixel's group and importance, looked up in the scene
 * traits. It then writes each matrix as a named variable, clears the flag and reports the file
 * path. On any exception it shows the error and leaves the flag set.
 */
using System;

using Fenlefen.Utilities;
using Fenlefen.Utilities.Colors;
using Fenlefen.Matlab;
using Fenlefen.OpenGLControls;

using Sharp3D.Math.Core;

namespace Fenlefen.Applications.Studio.Styles
{
    class MatExportStyle : ArtisticStyle
    {
        #region Fields

        /// <summary>
        /// Supplies a group and an importance value for each element, plus the importance used for
        /// background pixels.
        /// </summary>
        private SceneTraits sceneTraits;
        private MatExportConfigControl configControl;

        #endregion

        #region Constructors

        public MatExportStyle(SceneTraits sceneTraits)
            : base()
        {
            this.sceneTraits = sceneTraits;
            this.configControl = new MatExportConfigControl();
        }

        #endregion

        #region Properties

        /// <summary>
        /// All four buffers are requested because DrawStyle reads color, normals, depth and element
        /// IDs for every pixel.
        /// </summary>
        public override bool NeedsColor { get { return true; } }

        public override bool NeedsNormals { get { return true; } }

        public override bool NeedsDepth { get { return true; } }

        public override bool NeedsElementIDs { get { return true; } }

        public override System.Windows.Forms.Control ConfigControl
        {
            get { return configControl; }
        }

        #endregion

        #region Methods

        protected override void DrawStyle()
        {
            // With export off the method returns at once; this style makes no drawing calls at
            // all.
            if (!configControl.Export) return;

            try
            {
                MatFile outFile
                    = new MatFile(configControl.FileName,
                    MatFile.OpenMode.Write);
                // Matrices are indexed [row, column] = [y, x], so each has height rows and width
                // columns and matches the image layout.
                Matrix colorRed = new Matrix(height, width);
                Matrix colorGreen = new Matrix(height, width);
                Matrix colorBlue = new Matrix(height, width);
                Matrix depth = new Matrix(height, width);
                Matrix normalX = new Matrix(height, width);
                Matrix normalY = new Matrix(height, width);
                Matrix normalZ = new Matrix(height, width);
                Matrix objectID = new Matrix(height, width);
                Matrix group = new Matrix(height, width);
                Matrix importance = new Matrix(height, width);

                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        ColorRgb c = refImg.GetColorRgb(x, y);
                        colorRed[y, x] = c.Red;
                        colorGreen[y, x] = c.Green;
                        colorBlue[y, x] = c.Blue;

                        depth[y, x] = refImg.GetDepth(x, y);

                        Vector3F n = refImg.GetNormal(x, y);
                        normalX[y, x] = n.X;
                        normalY[y, x] = n.Y;
                        normalZ[y, x] = n.Z;

                        int e = refImg.GetElementID(x, y);
                        objectID[y, x] = e;
                        // Element ID -1 marks background, which has no entry in the scene traits
                        // arrays, so its group becomes -1 and its importance the background value.
                        // Any other ID is used directly as an index into Groups and Importances.
                        if (e == -1)
                        {
                            group[y, x] = -1;
                            importance[y, x] = sceneTraits.BackgroundImportance;
                        }
                        else
                        {
                            group[y, x] = sceneTraits.Groups[e];
                            importance[y, x] = sceneTraits.Importances[e];
                        }
                    }
                }

                // These are the variable names seen after loading the file in MATLAB; the variable
                // "object" holds the raw element IDs.
                outFile.PutVariable("colorRed", colorRed);
                outFile.PutVariable("colorGreen", colorGreen);
                outFile.PutVariable("colorBlue", colorBlue);

                outFile.PutVariable("depth", depth);

                outFile.PutVariable("normalX", normalX);
                outFile.PutVariable("normalY", normalY);
                outFile.PutVariable("normalZ", normalZ);

                outFile.PutVariable("object", objectID);
                outFile.PutVariable("group", group);
                outFile.PutVariable("importance", importance);

                colorRed.Dispose();
                colorGreen.Dispose();
                colorBlue.Dispose();
                depth.Dispose();
                normalX.Dispose();
                normalY.Dispose();
                normalZ.Dispose();
                objectID.Dispose();
                group.Dispose();
                importance.Dispose();

                outFile.Close();

                // "Export on next render": later redraws do not export again.
                configControl.Export = false;
                System.Windows.Forms.MessageBox.Show("Wrote mat file to:\n"
                    + configControl.FileName);
            }
            catch (Exception ex)
            {
                // Export remains true on this path, so the next draw tries the export again.
                System.Windows.Forms.MessageBox.Show(
                    "There was an error writing the mat file:\n\n"
                    + ex.ToString());
            }
        }

        #endregion
    }
}
