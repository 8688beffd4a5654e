/*
 * Holds the immutable description of a drop: its type, world position, optional camera, separation
 * radius and pause between items, all set once by the constructor. Subclasses supply
 * RandomItemsCount. RandomCountDropItemData draws it at random between bounds that its own
 * subclasses define.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.DropItems
{
    public abstract class DropItemData
    {
        protected DropItemData (
            DropItemType dropType, Vector3 globalPos, Camera targetCamera = null, float separationRadius = 0f, float pauseBetweenItems = -1f)
        {
            DropType = dropType;
            GlobalPos = globalPos;
            TargetCamera = targetCamera;
            SeparationRadius = separationRadius;
            PauseBetweenItems = pauseBetweenItems;
        }

        public abstract int RandomItemsCount { get; }
        public float SeparationRadius { get; private set; }
        public DropItemType DropType { get; private set; }
        public Vector3 GlobalPos { get; private set; }
        public Camera TargetCamera { get; private set; }
        public float PauseBetweenItems { get; private set; }
    }





    public abstract class RandomCountDropItemData : DropItemData
    {
        protected RandomCountDropItemData (
            DropItemType dropType, Vector3 globalPos, Camera targetCamera = null, float separationRadius = 0f, float pauseBetweenItems = -1f)
            : base(dropType, globalPos, targetCamera, separationRadius, pauseBetweenItems)
        {}

        public sealed override int RandomItemsCount
        {
            // A new value is drawn on each read. The integer overload of Random.Range excludes the
            // maximum, so bounds of 5 and 10 yield 5 to 9, and equal bounds return the minimum.
            get { return UnityEngine.Random.Range(MinItemsCount, MaxItemsCount); }
        }
		
        public abstract int MinItemsCount { get; }
        public abstract int MaxItemsCount { get; }
    }
}
