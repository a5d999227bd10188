/*
 * Describes one script command as a list of its parameter names. Built from a name, it drops a
 * leading "Com" and searches the loaded Zenlelio.Micro.Processing.dll for a public type of that
 * name. It adds one ParameterItem for each public method or property that carries
 * FunctionPropertyAttribute. The copy constructor copies the name and parameter names without any
 * lookup.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{   
    class CommanderItem : List<ParameterItem>
    {
        public CommanderItem(CommanderItem item)
        {
            this.Name = item.Name;
 
            foreach (ParameterItem ip in item)
            {
                // New ParameterItem objects, so renaming a parameter of the copy leaves the source
                // item untouched.
                this.Add(new ParameterItem(ip.Name));
            }
        }

        public CommanderItem(string name)
        {
            this.Name = name;
            this.Init(name);           
        }

        public System.Collections.IEnumerable Parameters
        {
            get
            {
                return this;
            }
        }

        public string Name{get;set;}


        private void Init(string name)
        {
            if (name.StartsWith("Com"))
            {
                // "ComGauss" becomes "Gauss", so the lookup is for
                // "Zenlelio.Micro.Processing.Gauss".
                name = name.Substring(3);
            }
            
            // Only assemblies already loaded into the current AppDomain are searched; if the
            // processing assembly isn't loaded yet, the item gets no parameters.
            System.Reflection.Assembly[] ass = System.AppDomain.CurrentDomain.GetAssemblies();
           
            foreach (System.Reflection.Assembly asse in ass)
            {
                System.Reflection.Module xmod = asse.ManifestModule;
                if (xmod.Name == "Zenlelio.Micro.Processing.dll")
                {
                    // The lookup ignores case and returns null instead of throwing, so an unknown
                    // name yields an item with no parameters.
                    Type compartmentType = asse.GetType("Zenlelio.Micro.Processing." +  name, false, true);

                    if (compartmentType != null)
                    {
                        System.Reflection.MemberInfo[] miArray = compartmentType.GetMembers();

                        foreach (System.Reflection.MemberInfo mii in miArray)
                        {
                            if (mii.MemberType == System.Reflection.MemberTypes.Method || mii.MemberType == System.Reflection.MemberTypes.Property)
                            {
                                object[] objAttrs = mii.GetCustomAttributes(true);

                                bool foundD = false;
                                // A member with several matching attributes is still added once,
                                // because the flag only decides after the loop whether to add it.
                                foreach (object objX in objAttrs)
                                {
                                    if (objX is FunctionPropertyAttribute)
                                    {
                                        foundD = true;
                                        
                                    }
                                }

                                if (foundD)
                                {
                                    this.Add(new ParameterItem(mii.Name));
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
