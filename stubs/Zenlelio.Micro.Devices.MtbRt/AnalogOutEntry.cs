// Stand-in for the device host's analog output port of an IO card: a voltage within the port's range, kept as the card's parameter AnalogOut<n>.
using System;
using System.ComponentModel;

namespace Zenlelio.Micro.Devices.MtbRt
{
    public class AnalogOutEntry : BindableObject
    {
        private readonly IOCard card;
        private readonly int number;

        public AnalogOutEntry(IOCard card, int number, string label, double minimum, double maximum)
        {
            this.card = card;
            this.number = number;
            Label = label;
            Minimum = minimum;
            Maximum = maximum;
            card.PropertyChanged += Card_PropertyChanged;
        }

        public string Label { get; private set; }

        public double Minimum { get; private set; }

        public double Maximum { get; private set; }

        /// <summary>
        /// The voltage to send; a value outside the port's range is sent as the nearest limit.
        /// </summary>
        public double Value
        {
            get { return card.GetPortValue("AnalogOut" + number, false, Minimum); }
            set { card.SetPortValue("AnalogOut" + number, Math.Max(Minimum, Math.Min(Maximum, value))); }
        }

        public double ActualValue
        {
            get { return card.GetPortValue("AnalogOut" + number, true, Minimum); }
        }

        private void Card_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AnalogOut" + number)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Value"));
            }
            else if (e.PropertyName == "ActualAnalogOut" + number)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("ActualValue"));
            }
        }
    }
}
