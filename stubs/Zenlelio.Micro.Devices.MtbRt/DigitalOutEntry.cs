// Stand-in for the device host's digital output port of an IO card: enable state, port mode and delay, kept as the card's parameters DigitalOutEnabled<n>, DigitalOutMode<n>, DigitalOutDelay<n>.
using System.ComponentModel;

namespace Zenlelio.Micro.Devices.MtbRt
{
    public class DigitalOutEntry : BindableObject
    {
        private readonly IOCard card;
        private readonly int number;

        public DigitalOutEntry(IOCard card, int number, string label)
        {
            this.card = card;
            this.number = number;
            Label = label;
            card.PropertyChanged += Card_PropertyChanged;
        }

        public string Label { get; private set; }

        public bool IsEnabled
        {
            get { return card.GetPortValue("DigitalOutEnabled" + number, false, false); }
            set { card.SetPortValue("DigitalOutEnabled" + number, value ? "true" : "false"); }
        }

        public bool ActualIsEnabled
        {
            get { return card.GetPortValue("DigitalOutEnabled" + number, true, false); }
        }

        public IOCard.PortMode SelectedPortMode
        {
            get { return card.GetPortValue("DigitalOutMode" + number, false, IOCard.PortMode.RisingEdge); }
            set { card.SetPortValue("DigitalOutMode" + number, value.ToString()); }
        }

        public IOCard.PortMode ActualSelectedPortMode
        {
            get { return card.GetPortValue("DigitalOutMode" + number, true, IOCard.PortMode.RisingEdge); }
        }

        public double Delay
        {
            get { return card.GetPortValue("DigitalOutDelay" + number, false, 0.0); }
            set { card.SetPortValue("DigitalOutDelay" + number, value); }
        }

        public double ActualDelay
        {
            get { return card.GetPortValue("DigitalOutDelay" + number, true, 0.0); }
        }

        private void Card_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string name = e.PropertyName ?? string.Empty;
            bool actual = name.StartsWith("Actual");
            string parameter = actual ? name.Substring("Actual".Length) : name;
            if (parameter == "DigitalOutEnabled" + number)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(actual ? "ActualIsEnabled" : "IsEnabled"));
            }
            else if (parameter == "DigitalOutMode" + number)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(actual ? "ActualSelectedPortMode" : "SelectedPortMode"));
            }
            else if (parameter == "DigitalOutDelay" + number)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(actual ? "ActualDelay" : "Delay"));
            }
        }
    }
}
