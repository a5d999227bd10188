// Stand-in for the device host's analog input port of an IO card: the voltage it reads, kept as the card's actual parameter AnalogIn<n>.
using System.ComponentModel;

namespace Zenlelio.Micro.Devices.MtbRt
{
    public class AnalogInEntry : BindableObject
    {
        private readonly IOCard card;
        private readonly int number;

        public AnalogInEntry(IOCard card, int number, string label, double minimum, double maximum)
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

        public double ActualValue
        {
            get { return card.GetPortValue("AnalogIn" + number, true, Minimum); }
        }

        private void Card_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualAnalogIn" + number)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("ActualValue"));
            }
        }
    }
}
