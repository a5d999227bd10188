/*
 * Describes one stage move as optional X, Y and Z targets plus flags for precise X and Y moves and
 * for a relative Z move. GetCollectionGroup turns the set values into parameters for the stage
 * axes and the focus. The Data property is a text form of the move: reading it rebuilds the text
 * from the current values, and setting it parses the text and overwrites those values. Building
 * the step registers the stage component with the protocol description, and saving writes the text
 * form together with State.
 */
using System;
using System.Globalization;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// provides parameters to move the stage to the given position
    /// </summary>
	public class HighLevelProtocolMoveXYZ : HighLevelProtocolBase
    {
        public const string Name = "MoveXYZ";
        string data = string.Empty;


        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="context"></param>
        public HighLevelProtocolMoveXYZ(ExperimentContext context)
            : base(context)
        {
            // Every value starts unset, so a new step moves nothing, adds no parameters and gives
            // an empty Data string.
            X = null;
            Y = null;
            Z = null;
            IsXPrecise = null;
            IsYPrecise = null;
            IsZRelative = null;

            this.ProtocolDescription.RegisterComponent(ComponentIds.Stage.Id);
        }


        /// <summary>
        /// get or set the x coordinate
        /// null means don't move to x
        /// </summary>
        public float? X { get; set; }


        /// <summary>
        /// get or set the y coordinate
        /// null means don't move to y
        /// </summary>
        public float? Y { get; set; }


        /// <summary>
        /// get or set the z coordinate
        /// null means don't move to z
        /// </summary>
        public float? Z { get; set; }


        /// <summary>
        /// get or set the flag if the stage should move in a precise way to the x position
        /// </summary>
        public bool? IsXPrecise { get; set; }


        /// <summary>
        /// get or set the flag if the stage should move in a precise way to the y position
        /// </summary>
        public bool? IsYPrecise { get; set; }


        /// <summary>
        /// get or set the flag if the z coordinate is a relative movement
        /// </summary>
        public bool? IsZRelative { get; set; }

        /// <summary>
        /// SaveToXmlCore calls ToString on State, so State must be set before the step is saved.
        /// </summary>
        public ExperimentStateData State
        {
            get; set;
        }

        /// <summary>
        /// The text is rebuilt on every read, so it always matches the current values and never the
        /// last string that was assigned.
        /// </summary>
        public string Data
        {
            get
            {
                SerializeInData();
                return data;
            }

            set
            {
                // Assigning Data resets X, Y, Z and all three flags before parsing, so any key
                // missing from the text leaves its value null.
                data = value;
                DeserializeFromData();
            }
        }

        /// <summary>
        /// Each value that is set becomes one parameter. X and Y go to their own stage axis
        /// components and Z goes to the focus, while the relative Z flag appears only in the text
        /// form. For example, X = 10 with IsXPrecise = true and Z = 2 gives StageAxisX {Position
        /// 10, IsPrecise true} and Focus {Position 2}.
        /// </summary>
        public ParameterCollectionGroup GetCollectionGroup()
        {
            var collections = new ParameterCollectionGroup();

            if (X.HasValue)
            {
                collections.Add(ComponentIds.StageAxisX, new Parameter("Position", (double)X.Value));
            }

            if (Y.HasValue)
            {
                collections.Add(ComponentIds.StageAxisY, new Parameter("Position", (double)Y.Value));
            }

            if (Z.HasValue)
            {
                collections.Add(ComponentIds.Focus, new Parameter("Position", (double)Z.Value));
            }

            if (IsXPrecise.HasValue)
            {
                collections.Add(ComponentIds.StageAxisX, new Parameter("IsPrecise", IsXPrecise.Value));
            }

            if (IsYPrecise.HasValue)
            {
                collections.Add(ComponentIds.StageAxisY, new Parameter("IsPrecise", IsYPrecise.Value));
            }

            return collections;
        }


        /// <summary>
        /// return the mnemonic name of the protocol entry
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            return Name;
        }


        public override string ToString()
        {
            return "HighLevelProtocolMoveXYZ";
        }


        /// <summary>
        /// save the object into an xml storage
        /// </summary>
        /// <param name="st"></param>
        protected override void SaveToXmlCore(Micro.IXStorage st)
        {
            st.RemoveNodes();

            st.SetAttributeValue("Data", Data);
            st.SetAttributeValue("State", State.ToString());
        }


        private void SerializeInData()
        {
            // The text is a list of key=value pairs separated by spaces, written in invariant
            // culture with two decimals. Upper-case X or Y marks a precise move, and z_delta marks
            // a relative Z. For example, a precise X of 1.5, a Y of 2 and a relative Z of -0.25
            // give "X=1.50 y=2.00 z_delta=-0.25".
            data = string.Empty;

            if (this.X.HasValue)
            {
                if (this.IsXPrecise.HasValue && this.IsXPrecise.Value == true)
                {
                    data = string.Format(CultureInfo.InvariantCulture, "X={0:F2}", this.X.Value);
                }
                else
                {
                    data = string.Format(CultureInfo.InvariantCulture, "x={0:F2}", this.X.Value);
                }
            }


            // When X is unset the text starts with a space, as in " y=2.00"; the parser ignores
            // the empty piece this creates.
            if (this.Y.HasValue)
            {
                if (this.IsYPrecise.HasValue && this.IsYPrecise.Value == true)
                {
                    data += string.Format(CultureInfo.InvariantCulture, " Y={0:F2}", this.Y.Value);
                }
                else
                {
                    data += string.Format(CultureInfo.InvariantCulture, " y={0:F2}", this.Y.Value);
                }
            }

            if (this.Z.HasValue)
            {
                if (this.IsZRelative.HasValue && this.IsZRelative.Value == true)
                {
                    data += string.Format(CultureInfo.InvariantCulture, " z_delta={0:F2}", this.Z.Value);
                }
                else
                {
                    data += string.Format(CultureInfo.InvariantCulture, " z={0:F2}", this.Z.Value);
                }
            }
        }


        private void DeserializeFromData()
        {
            this.IsXPrecise = null;
            this.IsYPrecise = null;
            this.IsZRelative = null;
            this.X = null;
            this.Y = null;
            this.Z = null;
            
            // Keys are matched case-sensitively, and pieces that do not split into exactly two
            // parts at '=' are ignored. Values only keep two decimals across a round trip, so
            // 1.234 comes back as 1.23.
            var subs = data.Split(' ');

            foreach (var sub in subs)
            {
                var parts = sub.Split('=');

                if (parts.Length == 2)
                {
                    float fvalue = 0;
                    // The result of TryParse is ignored, and a failed parse leaves 0, so "x=abc"
                    // sets X to 0.
                    float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out fvalue);

                    if (parts[0] == "x")
                    {
                        this.X = fvalue;
                    }
                    else if (parts[0] == "y")
                    {
                        this.Y = fvalue;
                    }
                    else if (parts[0] == "z")
                    {
                        this.Z = fvalue;
                    }
                    else if (parts[0] == "z_delta")
                    {
                        this.Z = fvalue;
                        this.IsZRelative = true;
                    }
                    else if (parts[0] == "X")
                    {
                        this.X = fvalue;
                        this.IsXPrecise = true;
                    }
                    else if (parts[0] == "Y")
                    {
                        this.Y = fvalue;
                        this.IsYPrecise = true;
                    }
                }
            }
        }
    }
}
