/*
 * Presents one channel contrast object for binding: its names, illumination type and contrast
 * kinds, plus excitation and emission spectra in band and sampled form. Each spectrum view model
 * is built lazily on first read and then reused until Clear or SetData drops the cache.
 * Fluorescence contrast objects supply their own spectra. Every other kind gets spectra made only
 * of the One constants, so charts always have something to show. The two list properties bundle
 * the excitation and emission view models so a single chart can bind both.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.LM;
using Zenlelio.Micro.Acquisition;

using Purl.Net.Exeml;

//---------------------------------------------------------------------------
namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    //-----------------------------------------------------------------------
    public class ContrastObjectViewModel : ViewModelBase
    {
        //-------------------------------------------------------------------
        private ChannelContrastObject contrastObject;
        /// <summary>
        /// Lazily built spectrum view models; null means not yet built for the current contrast
        /// object, and Clear sets them all back to null.
        /// </summary>
        private SpectrumViewModel2 bandExcitationSpectrum;
        private SpectrumViewModel2 sampledExcitationSpectrum;
        private SpectrumViewModel2 bandEmissionSpectrum;
        private SpectrumViewModel2 sampledEmissionSpectrum;
        /// <summary>
        /// Cached pairs of excitation then emission view models, holding the same instances as the
        /// single spectrum fields.
        /// </summary>
        private List<SpectrumViewModel2> bandSpectra;
        private List<SpectrumViewModel2> sampledSpectra;
        
        //--------------------------------------------------------------------
        public ContrastObjectViewModel()
        {
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public String Name
        {
            // Every pass-through property reads contrastObject directly, so SetData with a
            // non-null object must come before any of them is read.
            get { return (contrastObject.Name); }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the short name.
        /// </summary>
        /// <value>The name.</value>
        public String ShortName
        {
            get { return (contrastObject.ShortName); }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the illumination type.
        /// </summary>
        /// <value>The illumination type.</value>
        public IlluminationType IlluminationType
        {
            get { return (contrastObject.IlluminationType); }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the contrast method.
        /// </summary>
        /// <value>The contrast method.</value>
        public ContrastManagerContrastMethods ContrastMethod
        {
            get { return (contrastObject.ContrastMethods); }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the contrast type.
        /// </summary>
        /// <value>The contrast type.</value>
        public ContrastTypes ContrastTypes
        {
            get { return (contrastObject.ContrastTypes); }
        }
        
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the excitation band spectrum of a fluorophore contrast object.
        /// Some other objects are handled like fluorophores - otherwise 
        /// we return one(empty spectrum)
        /// </summary>
        public SpectrumViewModel2 BandExcitationSpectrum
        {
          get
          {
            if (bandExcitationSpectrum == null)
            {
              // The is test picks the branch, and the following as cast then cannot yield null.
              // Any subtype of FluorescenceContrastObject takes the fluorescence branch too.
              if (this.contrastObject is FluorescenceContrastObject)
              {
                FluorescenceContrastObject fluorescenceContrastObject = this.contrastObject as FluorescenceContrastObject;
                // Uses the object's own excitation band spectrum, with BandSpectrum.One as the
                // fourth argument; the short name labels the curve.
                bandExcitationSpectrum = new SpectrumViewModel2("Excitation", 
                                                                this.contrastObject.ShortName,
                                                                fluorescenceContrastObject.ExcitationBandSpectrum,
                                                                BandSpectrum.One, 
                                                                false);
              }
              else
              {
                // Non-fluorescence objects get BandSpectrum.One for both spectrum arguments, so
                // the view model still exists and the chart binding never sees null.
                bandExcitationSpectrum = new SpectrumViewModel2("Excitation",
                                                                this.contrastObject.ShortName,
                                                                Zenlelio.Micro.LM.BandSpectrum.One, 
                                                                Zenlelio.Micro.LM.BandSpectrum.One, 
                                                                false);
              }
            }
            // The same instance is returned on every later read until Clear runs, so bindings and
            // the BandSpectra list share it.
            return bandExcitationSpectrum;
          }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the sampled excitation spectrum of a fluorophore 
        /// contrast object.
        /// Some other objects are handled like fluorophores - otherwise 
        /// we return one(empty spectrum)
        /// </summary>
        public SpectrumViewModel2 SampledExcitationSpectrum
        {
          get
          {
            if (sampledExcitationSpectrum == null)
            {
              if (this.contrastObject is FluorescenceContrastObject)
              {
                FluorescenceContrastObject fluorescenceContrastObject = this.contrastObject as FluorescenceContrastObject;
                // Same pattern as the band version, but with the sampled excitation data and
                // TransmittanceDataCollection.One in place of BandSpectrum.One.
                sampledExcitationSpectrum = new SpectrumViewModel2("Excitation",
                                                                   this.contrastObject.ShortName,
                                                                   fluorescenceContrastObject.ExcitationSampledSpectrum,
                                                                   TransmittanceDataCollection.One,
                                                                 false);
              }
              else
              {
                  // For objects without fluorescence data, both spectrum arguments are the
                  // TransmittanceDataCollection.One constant.
                  sampledExcitationSpectrum = new SpectrumViewModel2("Excitation", 
                                                                 this.contrastObject.ShortName,
                                                                Zenlelio.Micro.LM.TransmittanceDataCollection.One,
                                                                Zenlelio.Micro.LM.TransmittanceDataCollection.One,
                                                                 false);
              }
            }
            return sampledExcitationSpectrum;
          }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the emission band spectrum of a fluorophore contrast object.
        /// Some other objects are handled like fluorophores - otherwise 
        /// we return one(empty spectrum)
        /// </summary>
        public SpectrumViewModel2 BandEmissionSpectrum
        {
          get
          {
            if (bandEmissionSpectrum == null)
            {
              if (this.contrastObject is FluorescenceContrastObject)
              {
                FluorescenceContrastObject fluorescenceContrastObject = this.contrastObject as FluorescenceContrastObject;
                // Emission counterpart of the band excitation spectrum: the object's emission band
                // spectrum, labelled with the short name, BandSpectrum.One as the fourth argument.
                bandEmissionSpectrum = new SpectrumViewModel2("Emission",
                                                              this.contrastObject.ShortName,
                                                              fluorescenceContrastObject.EmissionBandSpectrum,
                                                              BandSpectrum.One, 
                                                              false);
              }
              else
              {
                // Non-fluorescence objects again fall back to BandSpectrum.One for both spectrum
                // arguments.
                bandEmissionSpectrum = new SpectrumViewModel2("Emission",
                                                              this.contrastObject.ShortName,
                                                              BandSpectrum.One,
                                                              BandSpectrum.One, 
                                                              false);
              }
            }
            return bandEmissionSpectrum;
          }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the sampled emission spectrum of a fluorophore contrast 
        /// object.
        /// Some other objects are handled like fluorophores - otherwise 
        /// we return one(empty spectrum)
        /// </summary>
        public SpectrumViewModel2 SampledEmissionSpectrum
        {
          get
          {
            if (sampledEmissionSpectrum == null)
            {
              if (this.contrastObject is FluorescenceContrastObject)
              {
                FluorescenceContrastObject fluorescenceContrastObject = this.contrastObject as FluorescenceContrastObject;
                // Sampled emission data of the fluorescence object, paired with
                // TransmittanceDataCollection.One as in the sampled excitation case.
                sampledEmissionSpectrum = new SpectrumViewModel2("Emission",
                                                                 this.contrastObject.ShortName,
                                                                 fluorescenceContrastObject.EmissionSampledSpectrum,
                                                                 TransmittanceDataCollection.One, 
                                                                 false);
              }
              else
              {
                // The fallback uses TransmittanceDataCollection.One for both spectrum arguments,
                // matching the sampled excitation fallback.
                sampledEmissionSpectrum = new SpectrumViewModel2("Emission", 
                                                                 this.contrastObject.ShortName,
                                                                Zenlelio.Micro.LM.TransmittanceDataCollection.One,
                                                                Zenlelio.Micro.LM.TransmittanceDataCollection.One,
                                                                false);
              }
            }
            return sampledEmissionSpectrum;
          }
        }

        //--------------------------------------------------------------------
        public List<SpectrumViewModel2> BandSpectra
        {
            get 
            {
              if (bandSpectra == null)
              {
                // Building the list reads both band getters, which creates those spectrum view
                // models if they do not exist yet; the list always has two entries, excitation
                // first and emission second.
                bandSpectra = new List<SpectrumViewModel2>();
                bandSpectra.Add(BandExcitationSpectrum);
                bandSpectra.Add(BandEmissionSpectrum);
              }
              return bandSpectra; 
            }
        }

        //--------------------------------------------------------------------
        public List<SpectrumViewModel2> SampledSpectra
        {
            get 
            {
              if (sampledSpectra == null)
              {
                // Same order as BandSpectra: sampled excitation at index 0, sampled emission at
                // index 1.
                sampledSpectra = new List<SpectrumViewModel2>();
                sampledSpectra.Add(SampledExcitationSpectrum);
                sampledSpectra.Add(SampledEmissionSpectrum);
              }
              return sampledSpectra; 
            }
        }
        
        //--------------------------------------------------------------------
        public void Clear()
        {
            // Dropping every cached view model makes the next read rebuild it from the current
            // contrastObject. The two lists are dropped too, so they cannot keep stale instances.
            bandExcitationSpectrum = null;
            sampledExcitationSpectrum = null;
            bandEmissionSpectrum = null;
            sampledEmissionSpectrum = null;
            bandSpectra = null;
            sampledSpectra = null;
        }
        /// <summary>
        /// Gets the data.
        /// </summary>
        public ChannelContrastObject GetData()
        {
            return (contrastObject);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="contrastObject">The contrast object.</param>
        public void SetData(ChannelContrastObject contrastObject)
        {
            // Clearing before the new object is stored keeps spectra built for the previous object
            // from being returned for this one.
            Clear();

            this.contrastObject = contrastObject;
        }
    }
}
