using System.Collections.Generic;
using BotTangoSerial;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A light on the driver board that shows a colour, known there by the identifier the user
    /// set. Its three dimensions are red, green and blue.
    /// </summary>
    public class ColorLight : EffectorPart, IAnimatable, IDimensionalAnimatable
    {
        private static readonly string[] dimensionNames = { "Red", "Green", "Blue" };

        public string identifier;
        public Color homeColor;
        private ColorLightDriver driver;

        public ColorLight(string name, string identifier, Color homeColor) : base(name)
        {
            this.identifier = identifier;
            this.homeColor = homeColor;
            driver = new ColorLightDriver(this);
        }

        public IAnimatableDriver GetAnimatableDriver()
        {
            return driver;
        }

        public BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
        {
            return new DimensionalAnimationTrack(this, parentClip);
        }

        /// <summary>
        /// A dimensional map: one movement sub map for each colour channel.
        /// </summary>
        public ILiveControlMap CreateNewControlMap()
        {
            ControlMap_DimensionalMovement map = new ControlMap_DimensionalMovement();
            map.InitAsNew(this);
            return map;
        }

        public int GetNumberOfTotalDimensions()
        {
            return dimensionNames.Length;
        }

        public int GetNumberOfAnimatableDimensions()
        {
            return dimensionNames.Length;
        }

        public List<int> GetAnimatableDimensionIndexes()
        {
            return new List<int> { 0, 1, 2 };
        }

        public string GetDimensionDescription(int dimension)
        {
            return dimensionNames[dimension];
        }

        public override string GetSerialIdentifier()
        {
            return identifier;
        }

        /// <summary>
        /// The light starts at the current colour, or at the given one.
        /// </summary>
        public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
        {
            Color start = ColorDriverTargetUtil.DimensionalTargetToColor((overrideStartingTarget ?? driver.GetCurrentTarget()) as DimensionalMovementDriverTarget);
            return new ColorEventCasterHardwareConfiguration(identifier, start);
        }

        public override float? GetMaxNormalizedMovementPerSecond()
        {
            return null;
        }
    }
}
