/*
 * Carries the data for an event about one panel item: its name, group, index and global id, its
 * previous, current and raw values, a level scale factor and timing. Every member is a plain
 * get/set property with no checks, so the sender fills in whatever it needs.
 */
using System;


namespace Weltezo.Titan.Controllers.Console
{
    public class PanelItemEventArgs: EventArgs
    {
        private string id;
        private string group;
        private int index;
        private float oldValue;
        private float value;
        private float rawValue;
        /// <summary>
        /// Defaults to 1.0, unlike the other numeric fields, which start at zero.
        /// </summary>
        private float levelScaleFactor = 1.0f;
        private double timeDelta;
        private int globalId;

        /// <summary>
        /// Exposes the id field under the name ItemName.
        /// </summary>
        public string ItemName
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public string Group
        {
            get { return this.group; }
            set { this.group = value; }
        }

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        public float OldValue
        {
            get { return this.oldValue; }
            set { this.oldValue = value; }
        }

        public float Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public float RawValue
        {
            get { return this.rawValue; }
            set { this.rawValue = value; }
        }

        public float LevelScaleFactor
        {
            get { return this.levelScaleFactor; }
            set { this.levelScaleFactor = value; }
        }

        public double TimeDelta
        {
            get { return this.timeDelta; }
            set { this.timeDelta = value; }
        }

        /// <summary>
        /// An auto-property, unlike the others; it holds DateTime.MinValue until it is set.
        /// </summary>
        public DateTime TimeStamp
        {
            get;
            set;
        }

        public int GlobalId
        {
            get { return this.globalId; }
            set { this.globalId = value; }
        }
    }
}
