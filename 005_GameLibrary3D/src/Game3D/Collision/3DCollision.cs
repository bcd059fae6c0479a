namespace Game3D.Collision
{
    using System;
    using System.Collections;
    using Microsoft.DirectX;
    using Ixvozo;

    /// <summary>
    /// This class is a collision category manager to help
    /// simplify bit selection. It keeps a static list of categories
    /// to bitmask mapping and dispenses unique masks
    /// to new categories. Use to assign bitmasks
    /// in a category based way for collisions.
    /// </summary>
    internal class CollisionMasks
    {
        static CollisionMasks()
        {
            categories = new Hashtable();
        }

        /// <summary>
        /// This clears the category list. This should be done
        /// before loading a new level so that bitmasks do not
        /// overextend (only 64 allowed) and so that you can
        /// begin parsing collision categories fresh without
        /// cetegory names conflicting with previous cetegories
        /// </summary>
        internal static void Clear()
        {
            categories.Clear();
        }

        /// <summary>
        /// This gets the bitmask for the given category. If the
        /// category is already defined, then it dispenses the
        /// correct bitmask. Otherwise it creates a new bitmask
        /// for the category if categories are available.
        /// This returns zeroed bitmask if no more masks available
        /// </summary>
        /// <param name="Category">
        /// This is the category to look up and get bitmask for.
        /// This is not case sensitive
        /// </param>
        /// <returns>
        /// Returns the bitmask for the given category.
        /// This also creates a new bitmask and adds it to the category
        /// list if necessary.
        /// </returns>
        internal static ulong GetMask(string Category)
        {
            // Name not case sensitive. Convert to lower
            // for sanely
            Category = Category.ToLower();

            // The bitmask we're going to end up assigning this category is going to be 
            // a mask of 1, bitshifted to the left by the number of categories we already have
            // assigned. We only have 64 (sizeof ulong) spots we can assign aka categories, 
            // so if we have 64 categories already, we return an empty mask, since we can't
            // shift to the left by more than 63 
            if (!categories.ContainsKey(Category))
            {
                // A ulong has 64 bits. Past that, an unused zero mask is returned and the category
                // is not stored, so asking again also returns 0.
                if (categories.Count >= 64)
                    return 0;
                
                // We don't have that category yet, so save it into the list.
                ulong Mask = (ulong)1 << categories.Count;

                // Add this new category to the category list
                categories[Category] = Mask;
                return Mask;
            }
            // We have that category, so that's all there is to it.
            return (ulong)(categories[Category]);
        }

        // This is the hash table that all our categories go into
        private static Hashtable categories;
    }

    /// <summary>
    /// Instances sort by Index, so sorting a list of them orders the collisions by that field.
    /// </summary>
    internal class CollisionInfo : IComparable
    {
        public CollisionInfo Clone()
        {
            // A shallow copy is enough because every field is a value type.
            return (CollisionInfo)MemberwiseClone();
        }

        public bool FoundCollision;
        public bool IsEmbedded;
        public Vector3 TargetIntersect = Vector3.Empty;
        public Vector3 SphereIntersect = Vector3.Empty;
        public Vector3 Normal = Vector3.Empty;
        public float Distance;
        public float Index;

        public int CompareTo(object obj)
        {
            return Index.CompareTo(((CollisionInfo)obj).Index);
        }
    }
}
