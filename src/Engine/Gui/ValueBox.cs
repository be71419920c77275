/*
 * A label that shows an integer stepped between a minimum and a maximum, displaying either a
 * matching string from TextValue or the number itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Belvavio.Engine.Gui
{
    public class ValueBox : Label
    {
        List<string> textValue = new List<string>();
        /// <summary>
        /// Every assignment updates Text. With TextValue {"Low","Mid","High"}, Value 1 shows Mid,
        /// while Value 5 or -1 shows the digits.
        /// </summary>
        public int Value { get { return value; } set { this.value = value; if (textValue.Count>value&&value>=0)Text = textValue[value]; else Text = value.ToString(); } }
        public int StepValue { get { return stepValue; } set { stepValue = value; } }
        public int MaxValue { get { return maxValue; } set { maxValue = value; } }
        public int MinValue { get { return minValue; } set { minValue = value; } }
        public List<string> TextValue { get { return textValue; } set { textValue = value; } }
        private int value, stepValue, maxValue, minValue;

        public ValueBox() 
        {

        }

        protected ValueBox(ValueBox src, bool cloneChildren)
            : base(src, cloneChildren)
        {
            this.value = src.value;
            this.stepValue = src.stepValue;
            this.maxValue = src.maxValue;
            this.minValue = src.minValue;
            // The clone gets its own copy of the string list, so changes to one list do not touch
            // the other.
            this.textValue = new List<string>(src.textValue);
        }

        public ValueBox(string name, string font, GuiPanel parent)
            : base(name, font, parent)
        {
        }

        /// <summary>
        /// Steps down, clamps at MinValue, then assigns through Value so the shown text is
        /// refreshed. Increment mirrors this against MaxValue.
        /// </summary>
        public void Decrement()
        {
            this.value -= this.stepValue;
            if (this.value < this.minValue) 
                this.value = this.minValue;
            this.Value = this.value;
        }

        public void Increment()
        {
            this.value += this.stepValue;
            if (this.value>this.maxValue) 
                this.value = this.maxValue;
            this.Value = this.value;
        }

        public override string ToString()
        {
            return "ValueBox::" + name;
        }
        protected override void Serialise(BinaryWriter bw)
        {
            base.Serialise(bw);
            bw.Write(this.minValue);
            bw.Write(this.maxValue);
            bw.Write(this.stepValue);
            bw.Write(this.value);
            bw.Write(this.textValue.Count);
            foreach (string s in this.textValue)
                bw.Write(s);
        }
        /// <summary>
        /// Fields are read in the order written: min, max, step, value, then the string count and
        /// the strings. value is set on the field, so Text is not refreshed here. The strings are
        /// appended to any already in the list.
        /// </summary>
        protected override void DeSerialise(BinaryReader br)
        {
            base.DeSerialise(br);
            this.minValue = br.ReadInt32();
            this.maxValue = br.ReadInt32();
            this.stepValue = br.ReadInt32();
            this.value = br.ReadInt32();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
                this.textValue.Add(br.ReadString());
        }

        public override GuiPanel Clone(bool cloneChildren)
        {
            return new ValueBox(this, cloneChildren);
        }
    }
}
