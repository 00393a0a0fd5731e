/*
 * A serializable value type holding one integer ID, whose string form is that integer alone.
 */
namespace Fenlefen.Meshes.Generic.Tests
{
    using System;

    /// <summary>
    /// An ID
    /// </summary>
    [Serializable]
    public struct IDTrait
    {
        public int ID;

        public IDTrait(int id) { this.ID = id; }

        public override string ToString()
        {
            return this.ID.ToString();
        }
    }
}
