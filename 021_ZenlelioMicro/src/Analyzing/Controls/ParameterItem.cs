/*
 * Holds one command parameter's name, set by the constructor and changeable through Name.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    class ParameterItem
    {
        string name;

        public ParameterItem(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

 

    }
}
