// Stand-in for the device host's digital input port of an IO card: the level it reads, kept as the card's actual parameter DigitalInEnabled<n>.
using System.ComponentModel;

namespace Zenlelio.Micro.Devices.MtbRt
{
    public class DigitalInEntry : BindableObject
    {
        private readonly IOCard card;
        private readonly int number;

        public DigitalInEntry(IOCard card, int number, string label)
        {
            this.card = card;
            this.number = number;
            Label = label;
            card.PropertyChanged += Card_PropertyChanged;
        }

        public string Label { get; private set; }

        public bool ActualIsEnabled
        {
            get { return card.GetPortValue("DigitalInEnabled" + number, true, false); }
        }

        private void Card_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualDigitalInEnabled" + number)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("ActualIsEnabled"));
            }
        }
    }
}
