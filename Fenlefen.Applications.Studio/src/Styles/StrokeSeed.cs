/*
 * Holds one stroke seed: a 2D position, width, type, detail flag and age counter. It can also hold
 * a 3D world and model position together with the mesh element they belong to.
 */
using System;
using Fenlefen.Meshes.Custom.TriangleMeshes;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Sharp3D.Math.Core;

namespace Fenlefen.Applications.Studio.Styles {
    internal class StrokeSeed {

        public StrokeSeed() {
        }

        public StrokeSeed(float x, float y) {
            this.Position.X = x;
            this.Position.Y = y;
        }

        /// <summary>
        /// Chains to the position constructor first, then sets the width.
        /// </summary>
        public StrokeSeed(float x, float y, float width) : this(x, y) {
            this.Width = width;
        }

        public float Width;
        public bool Detail;
        public Vector2F Position;
        public StrokeType Type;
        /// <summary>
        /// Starts at zero, and nothing in this class changes it.
        /// </summary>
        public int Age = 0;

        // If this seed has an associated point in 3D space:
        public Vector3F WorldPosition;
        public Vector3F ModelPosition;
        public Element Element;
    };
}
