/*
 * Drives the preparation step of the scanner calibration wizard. When the step begins it points
 * the scan camera at the geometric calibration slide, measures the round target in a snapped image
 * and moves the stage until the target sits in a frame around the image centre. It then stores
 * that stage position in OpticArray[0]. While the step is active, stage-settled events re-run the
 * same measurement behind a static flag, and EndStepCore detaches that handler at once and again
 * through a 300 ms DispatcherTimer. View commands are built lazily and wrap the barcode search for
 * slide positions, the colour profile import from a CD-ROM or removable drive, and debug-gated
 * load and save. The image methods share one pattern: split off the first plane, threshold from
 * the grey range, measure regions and filter them by area and circularity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

// HCT is a system for automated slide scanning
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System.Xml;

    using Zenlelio.Micro.Analyzing.Apl;
    using Zenlelio.Micro.Analyzing.Measurement;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Cameras;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing;

    using Microsoft.Win32;

    /// <summary>
    /// Wizard step to prepare the slide scanner calibration.
    /// </summary>
    internal class SlideScannernPrepareStep : SlideScannerWizardStep
    {
        /// <summary>
        /// First position of the slide traverse.
        /// </summary>
        private double movedLeft = 100;

        /// <summary>
        /// x-Start position in pixel of the angle-evaluation-traverse
        /// </summary>
        private double xStart = 200;

        /// <summary>
        /// y-Start position in pixel of the angle-evaluation-traverse
        /// </summary>
        private double yStart = 200;

        /// <summary>
        /// Command that runs the debug test.
        /// </summary>
        private RelayCommand debugCommand;

        /// <summary>
        /// Command that imports the color slide calibration file.
        /// </summary>
        private RelayCommand importSlideCommand;

        /// <summary>
        /// Command that loads the optical data.
        /// </summary>
        private RelayCommand loadCommand;

        /// <summary>
        /// Command that searches for the calibration slides.
        /// </summary>
        private RelayCommand prepareCommand;

        /// <summary>
        /// Command that saves the optical data.
        /// </summary>
        private RelayCommand saveCommand;

        /// <summary>
        /// Indicates if a thread for circle detection is running.
        /// </summary>
        private static volatile bool circleDetectionRunning;

        /// <summary>
        /// Angle for scanner adjustment
        /// </summary>
        private double rotation;

        /// <summary>
        /// Angle for scanner adjustment in degree
        /// </summary>
        private double rotationDeg;

        /// <summary>
        /// Width of the calibration portal in case there is a 20mm x 60 calbration frame
        /// </summary>
        private double objectWidth;
        
        // for counting processed images
        private int cntImages;

        // for setting events
        private System.Windows.Threading.DispatcherTimer timer;

        /// <summary>
        ///  Initializes a new instance of the SlideScannernPrepareStep class.
        /// </summary>
        /// <param name="parentWizard">Parent wizard.</param>
        /// <param name="control">Type of control that is used to
        /// visualize this instance.</param>
        /// <param name="title">Title of this instance.</param>
        public SlideScannernPrepareStep(SlideScannerCalibrationWizard parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            // Both debug values are set only here, and their setters are private. The debug, load
            // and save commands read DebugMode in their predicates, so those predicates return
            // false unless this class changes it. The debug controls start hidden.
            DebugMode = false;

            // Hidden, unlike Collapsed, keeps the layout space of the debug controls in WPF, so
            // showing them later does not shift the rest of the view.
            DebugVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Gets command that is used to run the debug test.
        /// </summary>
        public ICommand RunDebugCommand
        {
            get
            {
                // The command is built on the first read and cached in the field, so every binding
                // gets the same instance. The predicate lambda reads DebugMode each time it is
                // called, not once when the command is created.
                if (this.debugCommand == null)
                {
                    this.debugCommand = this.MakeSaveRunCommand(c => this.DebugTest(), o => this.DebugMode);
                }

                return this.debugCommand;
            }
        }

        /// <summary>
        /// Gets command that is used to do the Import Slide calibration reference data
        /// </summary>
        public ICommand RunImportSlideCommand
        {
            get
            {
                if (this.importSlideCommand == null)
                {
                    // Passing true makes the import ask the user through a file dialog. Unlike the
                    // debug-gated commands, no predicate is given.
                    this.importSlideCommand = this.MakeSaveRunCommand(c => this.ImportSlideCalibrationFile(true), null);
                }

                return this.importSlideCommand;
            }
        }

        /// <summary>
        /// Gets command that is used to do the Load Optical Data.
        /// </summary>
        public ICommand RunLoadOpticalDataCommand
        {
            get
            {
                if (this.loadCommand == null)
                {
                    // Loading goes straight to the wizard. Like saving, it uses the DebugMode
                    // predicate.
                    this.loadCommand = this.MakeSaveRunCommand(c => this.Wizard.LoadOpticalData(), o => this.DebugMode);
                }

                return this.loadCommand;
            }
        }

        /// <summary>
        /// Gets command that is used to prepare calibration.
        /// </summary>
        public ICommand RunPrepareCalibrationCommand
        {
            get
            {
                if (this.prepareCommand == null)
                {
                    // The method group DoSearchForCalibrationSlides already takes the command's
                    // object parameter, so it is passed without a wrapping lambda. No predicate is
                    // given.
                    this.prepareCommand = this.MakeSaveRunCommand(this.DoSearchForCalibrationSlides, null);
                }

                return this.prepareCommand;
            }
        }

        /// <summary>
        /// Gets command that is used to do the Save Optical Data.
        /// </summary>
        public ICommand RunSaveOpticalDataCommand
        {
            get
            {
                if (this.saveCommand == null)
                {
                    this.saveCommand = this.MakeSaveRunCommand(c => this.Wizard.SaveOpticalData(), o => this.DebugMode);
                }

                return this.saveCommand;
            }
        }

        /// <summary>
        /// Gets HaveColorProfile.
        /// </summary>
        internal bool HaveColorProfile
        {
            get
            {
                // The disk is checked on every read and nothing is cached, so the value turns true
                // as soon as ImportSlideCalibrationFile has copied a profile to
                // ColorCalibrationFilename.
                return File.Exists(this.Wizard.ColorCalibrationFilename);
            }
        }

        /// <summary>
        /// Gets first calibration point.
        /// </summary>
        internal CalibrationPoint FirstCalPoint
        {
            get
            {
                // Pure pass-through to the wizard. MoveToStartPosition and MeasureCenterXY read
                // the stage position, focus, lamp intensity and target diameter from this point.
                return this.Wizard.FirstCalPoint;
            }
        }

        /// <summary>
        /// Gets a value indicating whether debug mode is selected.
        /// </summary>
        public bool DebugMode { get; private set; }

        /// <summary>
        /// Gets visibility of the debug controls.
        /// </summary>
        public Visibility DebugVisibility { get; private set; }
        
        /// <summary>
        /// Check if exposure time can be made as long as necessary by setting contrast, lamp intensties and focus position
        /// </summary>
        private bool checkFocusHCT()
        {
            // start position of color slide
            this.Devices.MoveToScanPosition(OpticArray.ColorSlide, false);
            // The stage goes to the colour slide and then to a fixed position, and autofocus runs
            // under five optical settings, with the whole cycle repeated ten times. Two 500 ms
            // waits per setting make 10 × 5 × 1 s = 50 s of waiting alone, before any autofocus
            // time. The method returns true on every path and keeps no focus result.
            if (this.Devices.IsPollux)
            {
                // On Pollux the stage moves to an absolute position and focus is set to a fixed
                // value. The other branch has no fixed focus: after a 500 ms settle wait it runs
                // an initial autofocus.
                this.Devices.MoveAbs(-21451, 22105);
                this.Devices.SetFocus(3500);
            }
            else
            {
                this.Devices.MoveAbs(62183, 52073);
                SlideScannerWizardHelper.Wait(500);
                this.Devices.RunAutofocusHCTMSC();
            }

            // Repeat autofocuss 10 times for testing reasons
            int repeatCount = 0;
            // repeatCount starts at 0 and is incremented at the top of each pass, and repeatAf is
            // cleared only when the count reaches 10 after a full pass. The body therefore runs
            // exactly ten times.
            bool repeatAf = true;
            while (repeatAf)
            {
                repeatCount++;

                // loop for exp time adjustment
                for (int iOpt = 0; iOpt < 5; iOpt++)
                {
                    // set optical setting
                    Wizard.RealizeOpticalSetting(iOpt);

                    // adjustments for environments
                    switch (iOpt)
                    {
                        // Each case belongs to the optical setting realised just before it for the
                        // same iOpt. Pollux sets the exposure with false as the second argument
                        // and also sets the transmitted-light lamp intensity; other devices set
                        // exposure only. Cases 3 and 4 apply identical values, so settings 3 and 4
                        // differ only in what RealizeOpticalSetting does.
                        case 0:

                            if (Wizard.Devices.IsPollux)
                            {
                                this.Devices.SetExposure(0.2, false);
                                this.Devices.SetIntensity(this.Devices.TlLamp, 21, false);
                            }
                            else
                            {
                                this.Devices.SetExposure(1);
                            }

                            break;

                        case 1:
                            if (Wizard.Devices.IsPollux)
                            {
                                this.Devices.SetExposure(0.2, false);
                                this.Devices.SetIntensity(this.Devices.TlLamp, 2.34, false);
                            }
                            else
                            {
                                this.Devices.SetExposure(1);
                            }

                            break;

                        // Setting 2 is the only one where a non-Pollux device gets exposure 4, and
                        // on Pollux the only one with exposure 0.175 instead of 0.2.
                        case 2:
                            if (Wizard.Devices.IsPollux)
                            {
                                this.Devices.SetExposure(0.175, false);
                                this.Devices.SetIntensity(this.Devices.TlLamp, 2.67, false);
                            }
                            else
                            {
                                this.Devices.SetExposure(4);
                            }

                            break;

                        case 3:
                            if (Wizard.Devices.IsPollux)
                            {
                                this.Devices.SetExposure(0.2, false);
                                this.Devices.SetIntensity(this.Devices.TlLamp, 5.68, false);
                            }
                            else
                            {
                                this.Devices.SetExposure(14);
                            }

                            break;

                        case 4:
                            if (Wizard.Devices.IsPollux)
                            {
                                this.Devices.SetExposure(0.2, false);
                                this.Devices.SetIntensity(this.Devices.TlLamp, 5.68, false);
                            }
                            else
                            {
                                this.Devices.SetExposure(14);
                            }

                            break;
                    }

                    // wait a moment
                    SlideScannerWizardHelper.Wait(500);

                    // do calibration af
                    this.Devices.RunAutofocusHCTMSC();

                    // do calibration af fine
                    this.Devices.RunAutofocusFineHCTMSC();

                    // do wait a moment
                    SlideScannerWizardHelper.Wait(500);
                }

                // ------------------------------------
                if (repeatCount == 10)
                {
                    // The loop ends only after the pass, so the tenth cycle still runs all five
                    // settings, each with its autofocus and fine autofocus.
                    repeatAf = false;
                }

            } // end repeat 10 times

            return true;
        }

        /// <summary>
        /// Write coordinates to Xml
        /// </summary>
        private void WriteCoordsReferences()
        {
            // all values are in pixel or stage micron

            // preview:
            Vector p1 = new Vector(1717.3, 1156.5);
            // Fixed preview pixel points and stage points are stored in OpticArray first and then
            // written into a PrescanCameraCalibration document with two FrameType entries. Each
            // entry holds a Prescan block in pixels and a Scan block in stage units, each with the
            // points Zero, M1, M2 and M3. Zero and M1 both carry point 1. Before the Scan2x3 entry
            // is written, the local stage Y values are shifted by 16161.
            OpticArray.PreviewP1 = p1;
            Vector p2 = new Vector(1421.9, 1156.5);
            OpticArray.PreviewP2 = p2;
            Vector p3 = new Vector(1281.3, 733.7);
            OpticArray.PreviewP3 = p3;

            // scan:
            Vector p1S = new Vector(-23757.2, 20199.5);
            Vector p2S = new Vector(-34258.2, 20177);
            Vector p3S = new Vector(-39236.1, 5168.2);

            // ---
            OpticArray.ScanP1 = p1S;
            // OpticArray is updated before the document is built, so the reference points are in
            // place even if the save at the end fails.
            OpticArray.ScanP2 = p2S;
            OpticArray.ScanP3 = p3S;

            XmlDocument doc = new XmlDocument();

            doc.CreateXmlDeclaration("1.0", "utf-8", "yes");

            XmlNode node = doc.CreateElement("PrescanCameraCalibration");
            doc.AppendChild(node);

            // two frametypes scan2x3 and scan1x3
            for (int i = 0; i < 2; i++)
            {
                // When i is 0, Scan1x3 is written with the base stage values. When i is 1, Scan2x3
                // is written after 16161 is added to each stage Y; for example, point 2's Y of
                // 20177 becomes 36338. The preview pixel points are the same in both entries.
                XmlNode frameTypeNode = doc.CreateElement("FrameType");

                XmlAttribute nameAttr = doc.CreateAttribute("Name");

                // name attribute, second frame type with y-offset
                if (i == 0)
                {
                    nameAttr.InnerText = "Scan1x3";
                }
                else
                {
                    nameAttr.InnerText = "Scan2x3";

                    // The shift accumulates on the locals. It holds once only because the loop has
                    // two iterations and shifts only on the second one; each further iteration
                    // would add another 16161.
                    p1S.Y = p1S.Y + 16161;
                    p2S.Y = p2S.Y + 16161;
                    p3S.Y = p3S.Y + 16161;
                }

                frameTypeNode.Attributes.Append(nameAttr);

                node.AppendChild(frameTypeNode);

                XmlNode previewNode = doc.CreateElement("Prescan");

                frameTypeNode.AppendChild(previewNode);

                // Only the Zero point carries a Unit attribute; the M points carry a Name
                // attribute only.
                XmlNode previewPointNode = doc.CreateElement("Point");

                XmlAttribute nameAttr1 = doc.CreateAttribute("Name");
                nameAttr1.InnerText = "Zero";

                XmlAttribute unitAttr1 = doc.CreateAttribute("Unit");
                unitAttr1.InnerText = "PixelCoordinaten";

                previewPointNode.Attributes.Append(nameAttr1);
                previewPointNode.Attributes.Append(unitAttr1);

                XmlNode previewXNode = doc.CreateElement("X");
                // Format "0" drops the fraction, so preview X 1717.3 is written as 1717.
                // WriteCoordsReferences2 uses "0.0" and keeps one decimal.
                previewXNode.InnerText = p1.X.ToString("0");

                previewPointNode.AppendChild(previewXNode);

                XmlNode previewYNode = doc.CreateElement("Y");
                previewYNode.InnerText = p1.Y.ToString("0");

                previewPointNode.AppendChild(previewYNode);

                previewNode.AppendChild(previewPointNode);

                // ----------------
                XmlNode previewPointNode1 = doc.CreateElement("Point");

                XmlAttribute nameAttr2 = doc.CreateAttribute("Name");
                nameAttr2.InnerText = "M1";

                previewPointNode1.Attributes.Append(nameAttr2);

                XmlNode previewXNode1 = doc.CreateElement("X");
                // M1 repeats point 1's coordinates, the same values already written for Zero.
                previewXNode1.InnerText = p1.X.ToString("0");

                previewPointNode1.AppendChild(previewXNode1);

                XmlNode previewYNode1 = doc.CreateElement("Y");
                previewYNode1.InnerText = p1.Y.ToString("0");

                previewPointNode1.AppendChild(previewYNode1);

                previewNode.AppendChild(previewPointNode1);

                // -----------------
                XmlNode previewPointNode2 = doc.CreateElement("Point");

                XmlAttribute nameAttr3 = doc.CreateAttribute("Name");
                nameAttr3.InnerText = "M2";

                previewPointNode2.Attributes.Append(nameAttr3);

                XmlNode previewXNode2 = doc.CreateElement("X");
                previewXNode2.InnerText = p2.X.ToString("0");

                previewPointNode2.AppendChild(previewXNode2);

                XmlNode previewYNode2 = doc.CreateElement("Y");
                previewYNode2.InnerText = p2.Y.ToString("0");

                previewPointNode2.AppendChild(previewYNode2);

                previewNode.AppendChild(previewPointNode2);

                // -----------------
                XmlNode previewPointNode3 = doc.CreateElement("Point");

                XmlAttribute nameAttr4 = doc.CreateAttribute("Name");
                nameAttr4.InnerText = "M3";

                previewPointNode3.Attributes.Append(nameAttr4);

                XmlNode previewXNode3 = doc.CreateElement("X");
                previewXNode3.InnerText = p3.X.ToString("0");

                previewPointNode3.AppendChild(previewXNode3);

                XmlNode previewYNode3 = doc.CreateElement("Y");
                previewYNode3.InnerText = p3.Y.ToString("0");

                previewPointNode3.AppendChild(previewYNode3);

                previewNode.AppendChild(previewPointNode3);

                // scan ==================================
                XmlNode scanNode = doc.CreateElement("Scan");

                frameTypeNode.AppendChild(scanNode);

                XmlNode scanPointNode = doc.CreateElement("Point");

                XmlAttribute scanPointAttr0 = doc.CreateAttribute("Name");
                scanPointAttr0.InnerText = "Zero";

                XmlAttribute unitAttr2 = doc.CreateAttribute("Unit");
                // Stage points carry the unit text StageCoordinaten and preview points
                // PixelCoordinaten; both strings are written exactly as given.
                unitAttr2.InnerText = "StageCoordinaten";

                scanPointNode.Attributes.Append(scanPointAttr0);
                scanPointNode.Attributes.Append(unitAttr2);

                XmlNode scanNodeX0 = doc.CreateElement("X");
                // Only Y is shifted between the two frame types. p1S.X of -23757.2 is written as
                // -23757 in both entries, while the Y written for Scan2x3 is 16161 higher than for
                // Scan1x3.
                scanNodeX0.InnerText = p1S.X.ToString("0");

                scanPointNode.AppendChild(scanNodeX0);

                XmlNode scanNodeY0 = doc.CreateElement("Y");
                scanNodeY0.InnerText = p1S.Y.ToString("0");

                scanPointNode.AppendChild(scanNodeY0);

                scanNode.AppendChild(scanPointNode);

                // -----------------
                XmlNode scanPointNode1 = doc.CreateElement("Point");

                XmlAttribute scanPointAttr1 = doc.CreateAttribute("Name");
                scanPointAttr1.InnerText = "M1";

                scanPointNode1.Attributes.Append(scanPointAttr1);

                XmlNode scanNodeX1 = doc.CreateElement("X");
                scanNodeX1.InnerText = p1S.X.ToString("0");

                scanPointNode1.AppendChild(scanNodeX1);

                XmlNode scanNodeY1 = doc.CreateElement("Y");
                scanNodeY1.InnerText = p1S.Y.ToString("0");

                scanPointNode1.AppendChild(scanNodeY1);

                scanNode.AppendChild(scanPointNode1);

                // -----------------
                XmlNode scanPointNode2 = doc.CreateElement("Point");

                XmlAttribute scanPointAttr2 = doc.CreateAttribute("Name");
                scanPointAttr2.InnerText = "M2";

                scanPointNode2.Attributes.Append(scanPointAttr2);

                XmlNode scanNodeX2 = doc.CreateElement("X");
                scanNodeX2.InnerText = p2S.X.ToString("0");

                scanPointNode2.AppendChild(scanNodeX2);

                XmlNode scanNodeY2 = doc.CreateElement("Y");
                scanNodeY2.InnerText = p2S.Y.ToString("0");

                scanPointNode2.AppendChild(scanNodeY2);

                scanNode.AppendChild(scanPointNode2);

                // -----------------
                XmlNode scanPointNode3 = doc.CreateElement("Point");

                XmlAttribute scanPointAttr3 = doc.CreateAttribute("Name");
                scanPointAttr3.InnerText = "M3";

                scanPointNode3.Attributes.Append(scanPointAttr3);

                XmlNode scanNodeX3 = doc.CreateElement("X");
                scanNodeX3.InnerText = p3S.X.ToString("0");

                scanPointNode3.AppendChild(scanNodeX3);

                XmlNode scanNodeY3 = doc.CreateElement("Y");
                scanNodeY3.InnerText = p3S.Y.ToString("0");

                scanPointNode3.AppendChild(scanNodeY3);

                scanNode.AppendChild(scanPointNode3);
            }

            // The target folder is CommonDocuments plus a fixed template subfolder.
            // XmlDocument.Save creates no directories and throws when the folder is missing. An
            // existing file at the path is overwritten.
            string folderData = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonDocuments);
            string path = folderData + @"\en\Templates\Scan Profile Templates\";
            string xmlTempfile = "PrescanCameraCalibration.xml";
            string xml = ".xml";
            path = path + xmlTempfile + xml;

            doc.Save(path);
        }

        /// <summary>
        /// Write coordinates to Xml
        /// </summary>
        private void WriteCoordsReferences2()
        {
            // all values are in pixel or stage micron

            // preview:
            Vector p1 = new Vector(1717.3, 1156.5);
            // Uses the same fixed points as WriteCoordsReferences, but writes only one FrameType,
            // Scan2x3, and applies no Y shift. Every X and Y is read back from OpticArray rather
            // than from the locals and formatted with one decimal. The path and file name are
            // built the same way, so each method overwrites the file the other wrote.
            OpticArray.PreviewP1 = p1;
            Vector p2 = new Vector(1421.9, 1156.5);
            OpticArray.PreviewP2 = p2;
            Vector p3 = new Vector(1281.3, 733.7);
            OpticArray.PreviewP3 = p3;

            // scan:
            Vector scanPoint1 = new Vector(-23757.2, 20199.5);
            Vector scanPoint2 = new Vector(-34258.2, 20177);
            Vector scanPoint3 = new Vector(-39236.1, 5168.2);

            // OpticArray must be assigned before the document is built, because every coordinate
            // below is read from OpticArray.PreviewP1 to PreviewP3 and ScanP1 to ScanP3.
            OpticArray.ScanP1 = scanPoint1;
            OpticArray.ScanP2 = scanPoint2;
            OpticArray.ScanP3 = scanPoint3;

            XmlDocument doc = new XmlDocument();

            var nodePrescan = doc.CreateElement("PrescanCameraCalibration");
            doc.AppendChild(nodePrescan);

            XmlNode frameTypeNode = doc.CreateElement("FrameType");
            XmlAttribute nameAttr = doc.CreateAttribute("Name");
            nameAttr.InnerText = "Scan2x3";
            frameTypeNode.Attributes.Append(nameAttr);
            nodePrescan.AppendChild(frameTypeNode);

            XmlNode previewNode = doc.CreateElement("Prescan");
            frameTypeNode.AppendChild(previewNode);

            // Zero preview -------------------------------------------
            XmlNode previewPointNode = doc.CreateElement("Point");

            XmlAttribute nameAttr1 = doc.CreateAttribute("Name");
            nameAttr1.InnerText = "Zero";

            XmlAttribute unitAttr1 = doc.CreateAttribute("Unit");
            unitAttr1.InnerText = "PixelCoordinaten";

            previewPointNode.Attributes.Append(nameAttr1);
            previewPointNode.Attributes.Append(unitAttr1);

            XmlNode previewXNode = doc.CreateElement("X");
            // One decimal is kept: PreviewP1.X of 1717.3 is written as 1717.3 and PreviewP3.Y of
            // 733.7 as 733.7.
            previewXNode.InnerText = OpticArray.PreviewP1.X.ToString("0.0");

            previewPointNode.AppendChild(previewXNode);

            XmlNode previewYNode = doc.CreateElement("Y");
            previewYNode.InnerText = OpticArray.PreviewP1.Y.ToString("0.0");

            previewPointNode.AppendChild(previewYNode);

            previewNode.AppendChild(previewPointNode);

            // preview 1
            XmlNode previewPointNode1 = doc.CreateElement("Point");

            XmlAttribute nameAttr2 = doc.CreateAttribute("Name");
            nameAttr2.InnerText = "M1";

            previewPointNode1.Attributes.Append(nameAttr2);

            XmlNode previewXNode1 = doc.CreateElement("X");
            // As in WriteCoordsReferences, M1 carries the same PreviewP1 values as Zero.
            previewXNode1.InnerText = OpticArray.PreviewP1.X.ToString("0.0");

            previewPointNode1.AppendChild(previewXNode1);

            XmlNode previewYNode1 = doc.CreateElement("Y");
            previewYNode1.InnerText = OpticArray.PreviewP1.Y.ToString("0.0");

            previewPointNode1.AppendChild(previewYNode1);

            previewNode.AppendChild(previewPointNode1);

            // preview 2
            XmlNode previewPointNode2 = doc.CreateElement("Point");

            XmlAttribute nameAttr3 = doc.CreateAttribute("Name");
            nameAttr3.InnerText = "M2";

            previewPointNode2.Attributes.Append(nameAttr3);

            XmlNode previewXNode2 = doc.CreateElement("X");
            previewXNode2.InnerText = OpticArray.PreviewP2.X.ToString("0.0");

            previewPointNode2.AppendChild(previewXNode2);

            XmlNode previewYNode2 = doc.CreateElement("Y");
            previewYNode2.InnerText = OpticArray.PreviewP2.Y.ToString("0.0");

            previewPointNode2.AppendChild(previewYNode2);

            previewNode.AppendChild(previewPointNode2);

            // preview 3 =================================================
            XmlNode previewPointNode3 = doc.CreateElement("Point");

            XmlAttribute nameAttr4 = doc.CreateAttribute("Name");
            nameAttr4.InnerText = "M3";

            previewPointNode3.Attributes.Append(nameAttr4);

            XmlNode previewXNode3 = doc.CreateElement("X");
            previewXNode3.InnerText = OpticArray.PreviewP3.X.ToString("0.0");

            previewPointNode3.AppendChild(previewXNode3);

            XmlNode previewYNode3 = doc.CreateElement("Y");
            previewYNode3.InnerText = OpticArray.PreviewP3.Y.ToString("0.0");

            previewPointNode3.AppendChild(previewYNode3);

            previewNode.AppendChild(previewPointNode3);

            // ============================================================
            XmlNode scanNode = doc.CreateElement("Scan");
            frameTypeNode.AppendChild(scanNode);

            // Zero scan
            XmlNode scanPointNode = doc.CreateElement("Point");

            XmlAttribute scanPointAttr0 = doc.CreateAttribute("Name");
            scanPointAttr0.InnerText = "Zero";

            XmlAttribute unitAttr2 = doc.CreateAttribute("Unit");
            unitAttr2.InnerText = "StageCoordinaten";

            scanPointNode.Attributes.Append(scanPointAttr0);
            scanPointNode.Attributes.Append(unitAttr2);

            XmlNode scanNodeX0 = doc.CreateElement("X");
            // Scan values are not shifted here, so ScanP1.Y of 20199.5 appears as 20199.5, unlike
            // the shifted Scan2x3 entry written by WriteCoordsReferences.
            scanNodeX0.InnerText = OpticArray.ScanP1.X.ToString("0.0");
            scanPointNode.AppendChild(scanNodeX0);

            XmlNode scanNodeY0 = doc.CreateElement("Y");
            scanNodeY0.InnerText = OpticArray.ScanP1.Y.ToString("0.0");
            scanPointNode.AppendChild(scanNodeY0);

            scanNode.AppendChild(scanPointNode);

            // scan 1
            XmlNode scanPointNode1 = doc.CreateElement("Point");

            XmlAttribute scanPointAttr1 = doc.CreateAttribute("Name");
            scanPointAttr1.InnerText = "M1";

            scanPointNode1.Attributes.Append(scanPointAttr1);

            XmlNode scanNodeX1 = doc.CreateElement("X");
            scanNodeX1.InnerText = OpticArray.ScanP1.X.ToString("0.0");

            scanPointNode1.AppendChild(scanNodeX1);

            XmlNode scanNodeY1 = doc.CreateElement("Y");
            scanNodeY1.InnerText = OpticArray.ScanP1.Y.ToString("0.0");

            scanPointNode1.AppendChild(scanNodeY1);

            scanNode.AppendChild(scanPointNode1);

            // scan 2
            XmlNode scanPointNode2 = doc.CreateElement("Point");

            XmlAttribute scanPointAttr2 = doc.CreateAttribute("Name");
            scanPointAttr2.InnerText = "M2";

            scanPointNode2.Attributes.Append(scanPointAttr2);

            XmlNode scanNodeX2 = doc.CreateElement("X");
            scanNodeX2.InnerText = OpticArray.ScanP2.X.ToString("0.0");

            scanPointNode2.AppendChild(scanNodeX2);

            XmlNode scanNodeY2 = doc.CreateElement("Y");
            scanNodeY2.InnerText = OpticArray.ScanP2.Y.ToString("0.0");

            scanPointNode2.AppendChild(scanNodeY2);

            scanNode.AppendChild(scanPointNode2);

            // scan 3 ================================================
            XmlNode scanPointNode3 = doc.CreateElement("Point");

            XmlAttribute scanPointAttr3 = doc.CreateAttribute("Name");
            scanPointAttr3.InnerText = "M3";

            scanPointNode3.Attributes.Append(scanPointAttr3);

            XmlNode scanNodeX3 = doc.CreateElement("X");
            scanNodeX3.InnerText = OpticArray.ScanP3.X.ToString("0.0");

            scanPointNode3.AppendChild(scanNodeX3);

            XmlNode scanNodeY3 = doc.CreateElement("Y");
            scanNodeY3.InnerText = OpticArray.ScanP3.Y.ToString("0.0");

            scanPointNode3.AppendChild(scanNodeY3);

            scanNode.AppendChild(scanPointNode3);

            string folderData = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonDocuments);
            string path = folderData + @"\en\Templates\Scan Profile Templates\";
            string xmlTempfile = "PrescanCameraCalibration.xml";
            string xml = ".xml";

            string cordsFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonDocuments), "Cords Origin");
            path = path + xmlTempfile + xml;

            // The save writes to the same path as WriteCoordsReferences and needs the folder to
            // exist already.
            doc.Save(path);
        }

        /// <summary>
        /// Test method called from command.
        /// </summary>
        /// <returns>True is process should continue. False if process should stop.</returns>
        private bool DebugTest()
        {
            // Only the fine frame autofocus runs, and the result is true on every call;
            // RunDebugCommand wraps this method.
            this.Devices.RunAutofocusFineMSCFrame();
            return true;
        }

        // can also be used with just one slide inserted
        /// <summary>
        /// Search for calibration slides to locate barcodes in preview and store positions
        /// </summary>
        /// <param name="data">data object for wizard</param>
        /// <returns>bool if all calibration slides are there</returns>
        public bool DoSearchForCalibrationSlides(object data)
        {
            // only for PrePrecessors
            if (this.Devices.IsPollux)
            {
                // limit framesize to get faster capture and barcodedetection. slideframe only
                Rect oldRect = this.Devices.PreviewCamera.FrameRectangle; // save current framerect to reset afterwards
                // Everything happens inside the Pollux branch; on other devices the method returns
                // true at once without searching. The frame rectangle saved above is restored
                // after the search, so the preview camera ends with its previous geometry although
                // it is cropped during the barcode snaps. The result is true on every path, even
                // when no geometric slide is found, so the outcome is read from
                // OpticArray.GeomSlide.
                Rect newRect = new Rect(300, 580, 950, 850);

                // get the geometric calibration slide, move and lowest magnification to exclude wrong barcode detection
                // and make preview image size smaller
                this.Devices.MoveToPreviewPosition(OpticArray.GeomSlide);

                // Device statement move stage next step enough wait!
                SlideScannerWizardHelper.Wait(0);
                // The crop is applied only after the stage move and wait. UpdateConfiguration and
                // Apply below push it to the camera, and the same pair runs again after oldRect is
                // restored.
                this.Devices.PreviewCamera.FrameRectangle = newRect;

                // don't take from live and don't forget to apply camera settings
                this.Devices.PreviewCamera.UpdateConfiguration();
                this.Devices.PreviewCamera.Apply();
                Wizard.ActivateCameraImage(this.Devices.PreviewCamera, false);
                // After the image is activated with false, the reflected and transmitted preview
                // lamps are set to 80 and 10. Inside the loop they are raised to 100 for every
                // snap.
                this.Devices.SetLampIntensity(this.Devices.PreviewLampRl, 80);
                this.Devices.SetLampIntensity(this.Devices.PreviewLampTl, 10);

                // used for recognizing barcodes
                var barcodeDetector = new BarcodeDetector();
                var availableTypes = barcodeDetector.BarcodeTypesAvailable;
                var readableTypes = barcodeDetector.BarcodeTypesToRead;
                var barcodeOrientations = BarcodeDetector.BarcodeOrientations;

                // Only the slot of the currently loaded tray is searched. column runs from 1 to 4,
                // and each (slot, column) pair names one preview position.
                var actualSlot = ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray;

                // get all four slide holder in view
                for (int column = 1; column <= 4; column++)
                {
                    // get barcode barcode parallel to x-axis, 4th fromt slide holder
                    this.Devices.MoveToPreviewPosition(new Tuple<int, int>(actualSlot, column));

                    // Device statement: move stage wait!
                    SlideScannerWizardHelper.Wait(0);
                    // Both lamps go to 100 before every snap, overriding the 80 and 10 set before
                    // the loop.
                    this.Devices.SetLampIntensity(this.Devices.PreviewLampRl, 100);
                    this.Devices.SetLampIntensity(this.Devices.PreviewLampTl, 100);

                    // Device statement: wait for lamps
                    SlideScannerWizardHelper.Wait(0);

                    // should be from exposures
                    SlideScannerWizardHelper.Wait(0);

                    // snap image
                    var img = this.Devices.SnapPreview();

                    // process image for barcode
                    barcodeDetector.Input = img;

                    // search in left upper corner only, avoiding dirt at lower left corner
                    barcodeDetector.RoiBounds = new SubsetBounds(300, 580, 950, 850);
                    // The ROI repeats the numbers of newRect, 300, 580, 950 and 850, so detection
                    // covers only that rectangle of the snapped image.
                    barcodeDetector.Execute();

                    // the barcode detector will return the barcode strings detected in a list
                    IList<string> barcodeString = barcodeDetector.Barcodes;
                    var roiBounds = barcodeDetector.RoiBounds;

                    // get barcode from actual frame
                    foreach (var code in barcodeString)
                    {
                        Log.InfoFormat("Detected Barcode {0}", code);
                        // Each detected string must match exactly. A match stores the current
                        // (slot, column) for that slide. If the same code shows up in several
                        // columns, the last column wins because each match overwrites the previous
                        // one. Unknown codes are only logged, and the search goes on with the next
                        // column.
                        switch (code)
                        {
                            case "474029-9030-000":
                                OpticArray.GeomSlide = new Tuple<int, int>(actualSlot, column);
                                Log.InfoFormat("Found geometrical slide at ({0}/{1})", actualSlot, column);
                                break;

                            case "474029-9041-000":
                                OpticArray.ColorSlide = new Tuple<int, int>(actualSlot, column);
                                Log.InfoFormat("Found color calibration slide at ({0}/{1})", actualSlot, column);
                                break;

                            default:
                                Log.WarnFormat("Unknown Barcode at slide {0}: '{1}'", column, code);
                                break;
                        }
                    }     
                }

                // when no slide found log an error, but can continue
                if (OpticArray.GeomSlide == null)
                {
                    // The check reads OpticArray.GeomSlide as a whole. Nothing in this method
                    // resets it before the loop, so a position stored earlier also passes this
                    // test.
                    Log.Error("Can't find geometrical calibration slide");
                }

                // switch off preview lamps
                this.Devices.SetLampIntensity(this.Devices.PreviewLampRl, 0, true);
                this.Devices.SetLampIntensity(this.Devices.PreviewLampTl, 0, true);

                // move to scan position and reset framerect
                if (OpticArray.GeomSlide != null)
                {
                    this.Devices.MoveToScanPosition(OpticArray.GeomSlide, false, false);
                }
                else
                {
                    // Without a geometric slide the scan position falls back to slot 1, column 1.
                    this.Devices.MoveToScanPosition(new Tuple<int, int>(1, 1), false, false);
                }

                // Restoring oldRect is pushed with the same UpdateConfiguration and Apply pair
                // that was used for the crop.
                this.Devices.PreviewCamera.FrameRectangle = oldRect;

                // don't take from live and don't forget to apply camera settings
                this.Devices.PreviewCamera.UpdateConfiguration();
                this.Devices.PreviewCamera.Apply();
                // Live preview is stopped before MoveToStartPosition runs. Its async flag defaults
                // to false here, and the scan camera image is activated only after it returns.
                this.Devices.StopLive(false);

                this.MoveToStartPosition();

                Wizard.ActivateCameraImage(this.Devices.ScanCamera, false);
            }

            // End devices.IsPollux

            return true;
        }

        /// <summary>
        /// Will be raised before this instance changes active state from inactive
        /// to active within the parent wizard.
        /// </summary>
        /// <param name="stepOptions">Step options.</param>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // ----------------------------------------------------------------
            this.CanMoveToNextStep = false;
            // Order matters here. CanMoveToNextStep is cleared first, so only the outcomes below
            // set it. SelectedCamera is set before the base call. LowestMagnification is stored
            // before MoveToStartPosition and MeasureCenterXY, which both read it; MeasureCenterXY
            // divides 750 by it to size the target frame.
            this.SelectedCamera = this.Devices.ScanCamera;

            // in case of AxiCam set exposure and lamp intensity
            if (this.SelectedCamera.Name == "AxiCamIC Scan")
            {
                // Special values apply to the camera named AxiCamIC Scan. On a Pollux device they
                // are overwritten below with 0.018 and 14, and MoveToStartPosition sets them again
                // for this camera.
                this.SelectedCamera.ExposureTime = 1;
                this.Devices.TlLamp.Intensity = 20;
            }

            base.BeginStepCore(stepOptions);

            this.IsRunning = true;

            // for strings to be displayed in gui
            Tuple<int, int> geomSlide = OpticArray.GeomSlide;

            // set and store lowest magnification
            Wizard.LowestMagnification = this.Devices.GetLowestMagnification();

            // geomSlide is read from OpticArray before this branch, and the message reads its
            // Item1 and Item2. On Pollux a slide position must therefore already be stored, for
            // example by DoSearchForCalibrationSlides.
            if (this.Devices.IsPollux)
            {
                this.SelectedCamera.ExposureTime = 0.018;
                this.Devices.TlLamp.Intensity = 14;

                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, string.Format("Loading calibration slide from position {0}/{1}", geomSlide.Item1, geomSlide.Item2), SlideScannerWizardHelper.MessageType.Info);

                SlideScannerWizardHelper.Wait(300);
                this.Devices.MoveToScanPosition(geomSlide, false, false);
            }
            else
            {
                // On other devices the slide is expected to lie on the stage already, so only a
                // message and a 300 ms wait happen.
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, string.Format("Geometric calibration slide on Stage)"), SlideScannerWizardHelper.MessageType.Info);
                SlideScannerWizardHelper.Wait(300);
            }

            // With a stored preparation, the previous exposure and centre are reused as a first
            // guess and CanMoveToNextStep turns true at once. Otherwise MoveToStartPosition(true)
            // sets up the optics and leaves the flag false, which leads into the centring branch
            // below.
            if (OpticArray.HavePrepared)
            {
                // try to adjust the settings for the stored conditions as a first guess
                this.Devices.ScanCamera.ExposureTime = OpticArray[0].ExposureTime;

                // move to values
                this.Devices.MoveAbs(OpticArray[0].CenterX, OpticArray[0].CenterY);

                this.CanMoveToNextStep = true;
            }
            else
            {
                MoveToStartPosition(true);
            }

            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Please ensure calibration slide is in place", SlideScannerWizardHelper.MessageType.Info);

            SlideScannerWizardHelper.Wait(100);
            double centerX, centerY, distToCenterX, distToCenterY;

            // This first measurement only refreshes the annotations on the wizard's camera image.
            // Its return value is ignored, and its out values are overwritten by the
            // re-measurement below.
            this.MeasureCenterXY(this.Devices.SnapScan(), this.Wizard.CameraImageDocument, 0, out centerX, out centerY, out distToCenterX, out distToCenterY);

            // The branch follows the flag set above, which in effect means whether
            // OpticArray.HavePrepared was true. It does not depend on the measurement just taken.
            if (!this.CanMoveToNextStep)
            {
                this.StatusMessage = "Move circle inside green frame   ";
                this.StatusColor = Brushes.OrangeRed;

                // coarse re-measurement
                this.CanMoveToNextStep = this.MeasureCenterXY(this.Devices.SnapScan(), this.Wizard.CameraImageDocument, 0, out centerX, out centerY, out distToCenterX, out distToCenterY);

                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Move circle inside green frame   ", SlideScannerWizardHelper.MessageType.TestNotOk);

                // Circle has to be positioned in center of lens field, circle does not have to contact surronding rectangle.
                if (this.MoveXYToCenter(distToCenterX, distToCenterY))
                {
                    // On success the stage position read after the centring moves becomes
                    // OpticArray[0]'s centre. GetXYPosition is called separately for X and Y.
                    this.StatusMessage = "Circle is in position    ";
                    SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Circle is in position    ", SlideScannerWizardHelper.MessageType.TestOK);

                    // center of putted object on stage is the home position of scanning
                    OpticArray[0].CenterX = this.Devices.GetXYPosition().X;
                    OpticArray[0].CenterY = this.Devices.GetXYPosition().Y;
                    this.StatusColor = Brushes.LawnGreen;
                    this.CanMoveToNextStep = true;
                }
            }
            else
            {
                // In the prepared case the stage returns to the stored centre, and the measurement
                // above is not consulted.
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Circle is in position    ", SlideScannerWizardHelper.MessageType.TestOK);
                this.Devices.MoveAbs(OpticArray[0].CenterX, OpticArray[0].CenterY);
                this.StatusMessage = "Circle is in position    ";
                this.StatusColor = Brushes.LawnGreen;
                this.CanMoveToNextStep = true;
            }

            // ------------------
            // list of cameras
            this.Wizard.CameraNames.Clear();

            // The camera list is rebuilt from scratch each time the step begins. On Pollux the
            // wizard's preview camera is left out; other devices list every camera. The label
            // falls back from Name to ComponentName to ComponentId. Cameras whose label is blank
            // or contains "broken" are skipped.
            foreach (Camera c in this.Devices.AvailableCameras)
            {
                // preview camera for stage and calibration not for scanner
                if (c != Wizard.PreviewCamera || !this.Devices.IsPollux)
                {
                    string cameraName = c.Name ?? c.ComponentName ?? c.ComponentId.ToString();

                    // skip broken cameras
                    if (!string.IsNullOrWhiteSpace(cameraName) && !cameraName.Contains("broken"))
                    {
                        this.Wizard.CameraNames.Add(new MetadataListItem(c, cameraName));
                    }
                }
            }

            // Both notifications are raised after the list is filled, so bindings read its final
            // contents.
            this.OnPropertyChanged("CameraNames");
            this.OnPropertyChanged("SelectedCamera");

            SlideScannerWizardHelper.Wait(100);

            // Event if position drifts
            this.Devices.Stage.ActualPositionSettled -= this.Stage_ActualPositionSettled;
            // Removing the handler before adding it keeps exactly one subscription when the step
            // begins again. The direct call then evaluates the current position once, without
            // waiting for a stage move.
            this.Devices.Stage.ActualPositionSettled += this.Stage_ActualPositionSettled;
            this.Stage_ActualPositionSettled(null, null);

            // Exposure is calculated for SelectedCamera after all centring, and IsRunning is
            // cleared only after that.
            this.Devices.CalculateExposureTime(this.SelectedCamera);
            this.IsRunning = false;
        }
        
        /// <summary>
        /// Evaluate circle when stage position was setteld
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">new position</param>
       private void Stage_ActualPositionSettled(object sender, EventArgs e)
        {
            // Runs on every settled stage position while subscribed, and is also called directly
            // from BeginStepCore and EndStepCore. The static circleDetectionRunning flag is shared
            // by all instances; while it is set, the measurement is skipped. The check at the end
            // runs in either case.
            if (!circleDetectionRunning)
            {
                circleDetectionRunning = true;

                double centerX, centerY, distToCenterX, distToCenterY;
                // At first CanMoveToNextStep only records whether a circle was found. The
                // unprepared branch does not change it, and the final check can force it to true.
                this.CanMoveToNextStep = this.MeasureCenterXY(this.Devices.SnapScan(), this.Wizard.CameraImageDocument, 0, out centerX, out centerY, out distToCenterX, out distToCenterY);

                // When not yet prepared, the code tries to centre the target. On success it marks
                // preparation as done and stores the settled stage position, so later events take
                // the prepared branch.
                if (!OpticArray.HavePrepared)
                {
                    this.StatusMessage = "Move circle inside green frame   ";
                    this.StatusColor = Brushes.OrangeRed;
                    SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Move circle inside green frame   ", SlideScannerWizardHelper.MessageType.TestNotOk);

                    // Circle has to be positioned in center of lens field, circle does not have to contact surronding rectangle.
                    if (this.MoveXYToCenter(distToCenterX, distToCenterY))
                    {
                        this.StatusMessage = "Circle is in position    ";
                        this.StatusColor = Brushes.LawnGreen;
                        // Once HavePrepared is set, every later settled event and a later
                        // BeginStepCore reuse the stored centre instead of centring again.
                        OpticArray.HavePrepared = true;

                        // center of putted object on stage is the home position of scanning
                        OpticArray[0].CenterX = this.Devices.GetXYPosition().X;
                        OpticArray[0].CenterY = this.Devices.GetXYPosition().Y;
                        SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Circle is in position    ", SlideScannerWizardHelper.MessageType.TestOK);
                    }
                }
                else
                {
                    // While prepared, any settled position is followed by a move back to the
                    // stored centre. The position is therefore held there until the handler is
                    // detached.
                    this.Devices.MoveAbs(OpticArray[0].CenterX, OpticArray[0].CenterY);
                    this.StatusMessage = "Circle is in position    ";
                    this.StatusColor = Brushes.LawnGreen;
                    SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Circle is in position    ", SlideScannerWizardHelper.MessageType.TestOK);
                }

                // The flag is cleared after both branches, so the next event can measure again.
                circleDetectionRunning = false;
            }

            // This runs whether or not the measurement was skipped. A prepared step, a wizard
            // cancel or the step no longer being current each force CanMoveToNextStep to true,
            // even after a failed measurement.
            if (OpticArray.HavePrepared || SlideScannerWizardHelper.Cancel || !this.IsCurrentStep)
            {
                this.CanMoveToNextStep = true;
            }
        }

        /// <summary>
        /// Will be raised before this instance changes active state from active
        /// to inactive within the parent wizard.
        /// </summary>
        /// <param name="stepOptions">Step options.</param>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // The base class is notified first. Then one last evaluation runs, which in the
            // prepared case moves the stage back to the stored centre. After that the handler is
            // removed now, and KillEventTimer removes it again when its timer ticks 300 ms later.
            base.EndStepCore(stepOptions);
            Stage_ActualPositionSettled(null, null);
            this.KillEventTimer();
            this.Devices.Stage.ActualPositionSettled -= this.Stage_ActualPositionSettled;

            if (OpticArray.HavePrepared)
            {
                this.Devices.Stage.ActualPositionSettled -= this.Stage_ActualPositionSettled;
            }

            // When the step may move on, the stage position after the final evaluation becomes
            // OpticArray[0]'s centre.
            if (this.CanMoveToNextStep)
            {
                // center of putted object on stage is the home position of scanning
                OpticArray[0].CenterX = this.Devices.GetXYPosition().X;
                OpticArray[0].CenterY = this.Devices.GetXYPosition().Y;
            }
            
            this.CameraChangeable = false;

            this.IsRunning = false;
        }

        /// <summary>
        /// Move object from stage to scanner passage statement
        /// </summary>
        /// <param name="async">should come from options</param>
        private void MoveToStartPosition(bool async = false)
        {
            // Sets filters, reflector, exposure, lamp, focus and magnification for imaging the
            // calibration target, and records the exposure in OpticArray[0]. The async argument
            // reaches only the reflector call and the Pollux exposure calls; the non-Pollux
            // exposure is set with true explicitly. Both branches end by switching off an enabled
            // shading reference and setting OpticArray.HaveGeomSlide.
            this.Devices.SetFilter1Position(1);
            this.Devices.SetFilter2Position(1);

            if (this.Devices.IsPollux)
            {
                this.Devices.SetReflectorToTranmittedLight(async);

                // for grabbed images later
                this.Devices.SetExposure(0.018, async);

                // BeginStepCore restores OpticArray[0].ExposureTime for a prepared step, so the
                // value stored here becomes the next first-guess exposure.
                OpticArray[0].ExposureTime = 0.018;

                // for grabbed image of the calibration slide in future
                this.Devices.SetLampIntensity(this.Devices.TlLamp, this.FirstCalPoint.AssumedIntensityHitachi, false);

                // Special testing conditions for Cydavia
                if (this.Devices.ScanCamera.Name == "AxiCamIC Scan")
                {
                    // For the camera named AxiCamIC Scan, exposure and lamp are overridden to 1
                    // and 20, and the stored exposure follows the same value.
                    this.Devices.SetExposure(1, async);
                    OpticArray[0].ExposureTime = 1;
                    this.Devices.SetLampIntensity(this.Devices.TlLamp, 20, false);
                }

                if (this.Devices.IsPollux) // for grabbed images later (1.0sec per image)
                {
                    // conditional check, because focus position does not exist in HAI
                    this.Devices.MoveAbs(this.FirstCalPoint.Position);
                    this.Devices.SetFocus(this.FirstCalPoint.AssumedFocus);
                }

                // The wizard's LowestMagnification must already be set, which BeginStepCore does
                // before it calls this method. SetShutter then gets false for the TL shutter.
                this.Devices.SetMagnificationAndContrast(Wizard.LowestMagnification, true);
                this.Devices.SetShutter(this.Devices.TLShutter, false);

                // Light path update statement see ImageSettingMgr
                this.Devices.TlLamp.UpdateLightPath(LightPathType.Observation);

                // do not switch off prepared devices
            }
            else
            {
                // values coming from Design for HAI
                this.Devices.MoveAbs(this.FirstCalPoint.Position);
              
                // Non-Pollux values are lamp 5 and exposure 20, set with true. The same 20 is
                // stored in OpticArray[0].
                this.Devices.SetLampIntensity(this.Devices.TlLamp, 5);

                this.Devices.SetExposure(20, true);
                OpticArray[0].ExposureTime = 20;

                // for grabbed images
                this.Devices.SetMagnificationAndContrast(Wizard.LowestMagnification, true);

                // no shutter for transmitted light HCT
            }

            // for color slide scan istead of background image we use Shading Reference Image
            if (this.Devices.ScanCamera.IsShadingReferenceEnabled)
            {
                // IsShadingReference is cleared only when the camera reports the shading reference
                // as enabled.
                this.Devices.ScanCamera.IsShadingReference = false;
            }

            // HaveGeomSlide is set on both device paths, whether or not a slide was detected.
            OpticArray.HaveGeomSlide = true;
        }

        /// <summary>
        /// Move circle to center position
        /// </summary>
        /// <param name="distToCenterX">pixel difference x to wanted center position</param>
        /// <param name="distToCenterY">pixel difference y to wanted center position</param>
        /// <returns>true of object detected, otherwise false</returns>
        private bool MoveXYToCenter(double distToCenterX, double distToCenterY)
        {
            // Tries one corrective stage move along the axis with the larger offset and reports
            // whether MeasureCenterXY then finds the circle. The offsets are in the units
            // MeasureCenterXY derives from FirstCalPoint.Diameter and go straight to MoveRel. A
            // move that does not reduce the offset is undone by a move of minus twice the offset,
            // which leaves the stage the same distance on the other side of its start.
            double centerX = 0, centerY = 0, measuredDistToCenterX = 0, measuredDistToCenterY = 0;

            // one move mainly in x or mainly in y
            int testMode = 1;

            bool isObjectDetected = false;
            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Move circle to center", SlideScannerWizardHelper.MessageType.Info);

            // If either offset is exactly 0, nothing moves and the result is false.
            // MeasureCenterXY returns zero offsets when it finds no circle, so a failed detection
            // ends here; so does a circle exactly centred on one axis.
            if ((distToCenterX != 0) && (distToCenterY != 0))
            {
                // testMode starts at 1 and the condition is testMode < 2, so the body runs once.
                for (; testMode < 2; testMode++)
                {
                    // mainly in x direction than y
                    if (Math.Abs(distToCenterX) >= Math.Abs(distToCenterY))
                    {
                       // Example: offsets (500, 200) choose x because 500 ≥ 200, so the stage
                       // moves 500 in x. A tie also chooses x.
                       this.Devices.MoveRel(distToCenterX, 0);
                        SlideScannerWizardHelper.Wait(100);

                        // move in x
                        isObjectDetected = this.MeasureCenterXY(this.Devices.SnapScan(), this.Wizard.CameraImageDocument, 0, out centerX, out centerY, out measuredDistToCenterX, out measuredDistToCenterY);
                        // Any detection after the move ends the method with true at once, before
                        // the distance checks below run.
                        if (isObjectDetected)
                        {
                            return true;
                        }

                        // ! test loop: move back if the distance did not decrease
                        if (!(Math.Abs(measuredDistToCenterX) < Math.Abs(distToCenterX)) || (measuredDistToCenterX == 0))
                        {
                            // Reached when the new x offset is not smaller, or is 0 because
                            // nothing was found. Moving by -2 × 500 = -1000 from the moved
                            // position leaves the stage 500 to the negative side of its start.
                            this.Devices.MoveRel(-2 * distToCenterX, 0);
                        }

                        continue;
                    }
                    else
                    {
                        // mainly in y direction
                        this.Devices.MoveRel(0, distToCenterY);
                        // The y branch has no undo of its own. The check after the branches
                        // handles y and is reached only from this branch.
                        SlideScannerWizardHelper.Wait(100);

                        // move in y
                        isObjectDetected = this.MeasureCenterXY(this.Devices.SnapScan(), this.Wizard.CameraImageDocument, 0, out centerX, out centerY, out measuredDistToCenterX, out measuredDistToCenterY);

                        if (isObjectDetected)
                        {
                            return true;
                        }
                    }

                    // ! last test loop, exit condition, otherwise continuous negativ one move
                    if ((Math.Abs(measuredDistToCenterY) < Math.Abs(distToCenterY)) && (measuredDistToCenterY != 0)) continue;
                    // This runs only after the y branch, unless the measured y offset shrank and
                    // is non-zero, in which case continue skips it. With an original y offset of
                    // 200 it moves -400 in y.
                    this.Devices.MoveRel(0, -2 * distToCenterY);
                }

                // A final measurement after the corrections decides the result.
                isObjectDetected = this.MeasureCenterXY(this.Devices.SnapScan(), this.Wizard.CameraImageDocument, 0, out centerX, out centerY, out measuredDistToCenterX, out measuredDistToCenterY);
            }

            return isObjectDetected;
        }

        /// <summary>
        /// Detect circular object used for setting calibration slide in stage passage
        /// </summary>
        /// <param name="inImage">image to be evaluated</param>
        /// <param name="outImage">image to be displayed with annotation</param>
        /// <param name="mode">0 is default scaling, otherwise draft scaling</param>
        /// <param name="xC">x-parameter from circle detection</param>
        /// <param name="yC">y-parameter from circle detection</param>
        /// <param name="distToCenterX">modification to get object to center</param>
        /// <param name="distToCenterY">modification to get object to center</param>
        /// <returns>true if a circular object was detected, otherwise false</returns>
        private bool MeasureCenterXY(ImageDocument inImage, ImageDocument outImage, int mode, out double xC, out double yC, out double distToCenterX, out double distToCenterY)
        {
            // Finds the first region inside the image that is large and round, draws it with a
            // crosshair and a frame, and turns its offset from the image centre into the units of
            // FirstCalPoint.Diameter. All out values stay 0 and the result is false when no region
            // qualifies.
            bool foundObj = false;
            xC = 0;
            yC = 0;
            distToCenterX = 0;
            distToCenterY = 0;
            double diam = -1;

            // A null image returns false with all out values 0; MoveXYToCenter makes no move for
            // zero offsets.
            if (inImage == null)
            {
                return false;
            }

            // Only collection[0] from Split2d is analysed. The accessors and analyzer are disposed
            // after the region loop, whether a circle was found or not.
            ImageAccessorCollection collection = inImage.CreateAccessor().Split2d();
            ImageAccessor img1 = collection[0];
            var a = new Analyzer2dData();
            a.SetImageSize(img1, 15);
            var imGrey = a.AddImage("imGrey", img1);
            var functions = new Analyzer2dFunctions(a);
            
            var iiFunctions = functions.FunctionsImageToRegions;

            // gray value segementation as preparation
            functions.FunctionsImageToImage.Median(imGrey, imGrey, 3);

            var reg = new Region2d();
            var regs1 = a.AddRegions("regs", 2);

            var regionForGreyValueDistribution = new Region2d();
            regionForGreyValueDistribution.SetRectangle(0, 0, imGrey.Width, imGrey.Height);
            var meas = new Measure2dIntensity { Image = imGrey, Region = regionForGreyValueDistribution };
            double minVal = meas.IntensityMinimum();
            double maxVal = meas.IntensityMaximum();
            // The threshold is the midpoint of the grey range over the whole median-filtered
            // image. For example, minimum 20 and maximum 220 give level 120. Convert.ToInt32
            // rounds the level to an integer before SplitBinary splits with the bounds 0 and
            // level.
            double level = ((maxVal - minVal) / 2) + minVal;
            
            iiFunctions.SplitBinary(imGrey, regs1, 0, Convert.ToInt32(level));

            double heightPix = imGrey.Height;
            double widthPix = imGrey.Width;

            // get the regions
            var geometric = a.Measure.Geometric;

            // Regions are visited in the order SplitBinary stores them. Regions that fail
            // geometric.Frame.IsInsideImage are skipped, and the first region that passes all
            // tests ends the loop with break.
            for (int i = 0; i < regs1.Count; i++)
            {
                reg = regs1[i];
                if (geometric.Frame.IsInsideImage(reg))
                {
                    // Mode 0 sets the geometric scale to 1.0; any other mode applies
                    // DraftScaling's factors before the measurements below.
                    if (mode == 0)
                    {
                        geometric.ScaleX = 1.0;
                        geometric.ScaleY = 1.0;
                    }
                    else
                    {
                        geometric.ScaleX = DraftScaling.ScaleX;
                        geometric.ScaleY = DraftScaling.ScaleY;
                    }

                    geometric.Region = reg;

                    double area = geometric.Area1();
                    double convArea = geometric.AreaConvex1();
                    double area2 = geometric.AreaF1();
                    double xMgpixelPos = geometric.CenterX();
                    double yMgpixelPos = geometric.CenterY();
                    double xCenterPixel = geometric.CenterX1();
                    double yCenterPixel = geometric.CenterY1();
                    double convPerimeter = geometric.PerimeterConvex1();
                    // radiusFit treats AreaF1 as the area of a circle: an area of 31416 gives
                    // radius 100 and diam 200.
                    double radiusFit = Math.Sqrt(area2 / Math.PI);
                    diam = 2 * radiusFit;
                    // Circularity is 4πA/P² with the convex perimeter. A disc gives 1 and a square
                    // gives π/4 ≈ 0.785, so the 0.85 limit rejects squares.
                    double circular = (4.0 * area * Math.PI) / (convPerimeter * convPerimeter);

                    // Both area tests together amount to convArea > 50000, since every value above
                    // 50000 is also above 500. A region also needs circularity above 0.85.
                    if (convArea > 500 && convArea > 50000 && circular > 0.85)
                    {
                        // All annotations are cleared first so that only this circle's drawings
                        // remain. The circle is drawn again further down under the name "circle",
                        // in the colour the frame test chooses.
                        SlideScannerWizardHelper.RemoveAllAnnotations(outImage);
                        SlideScannerWizardHelper.DrawCircle(outImage, "circle", xCenterPixel, yCenterPixel, diam, diam, false, Brushes.Green, LineDrawStyle.Solid, 4);

                        // draw crosshair
                        SlideScannerWizardHelper.DrawCenterX(outImage, "x" + i, xCenterPixel, yCenterPixel, 80, Brushes.Red, 2);
                        SlideScannerWizardHelper.DrawCenterY(outImage, "y" + i, xCenterPixel, yCenterPixel, 80, Brushes.Red, 2);

                        xC = xMgpixelPos;
                        yC = yMgpixelPos;

                        // scaling from pixel to stage units by the known diameter of the calibration circle
                        double scale = this.FirstCalPoint.Diameter / diam;
                        // Example: Diameter 3000 and diam 600 px give scale 5, so a 2000 × 1500 px
                        // image becomes 10000 × 7500 in scaled units.
                        double widthScaled = widthPix * scale;
                        double heightScaled = heightPix * scale;

                        // distance to center of ccd image
                        distToCenterX = (xCenterPixel * scale) - (widthScaled / 2);
                        distToCenterY = (yCenterPixel * scale) - (heightScaled / 2);

                        // frame the circle has to be inside, depending on magnification
                        double frameWidth = widthScaled - (750.0 / Wizard.LowestMagnification) - 100;
                        double frameWidthPix = frameWidth / scale;
                        double frameHeight = heightScaled - (750.0 / Wizard.LowestMagnification) - 100;
                        double frameHeightPix = frameHeight / scale;
                        double frameLeft = (widthScaled - frameWidth) / 2 / scale;
                        double frameTop = (heightScaled - frameHeight) / 2 / scale;

                        double boundTop = geometric.BoundTop1();
                        double boundLeft = geometric.BoundLeft1();
                        double boundRight = geometric.BoundRight1();
                        double boundBottom = geometric.BoundBottom1();

                        SolidColorBrush circleBrush = Brushes.Red;
                        SlideScannerWizardHelper.DrawRect(outImage, "rec", frameLeft, frameTop, frameWidthPix, frameHeightPix, string.Empty, Brushes.Chartreuse, LineDrawStyle.Dash, 5);

                        // The circle's bounding box must lie fully inside the frame to get the
                        // yellow-green outline; any edge outside the frame gives red.
                        if (boundTop < frameTop || boundBottom > frameTop + frameHeightPix || boundLeft < frameLeft || boundRight > frameLeft + frameWidthPix)
                        {
                            foundObj = false;
                            circleBrush = Brushes.Red;
                        }
                        else
                        {
                            circleBrush = Brushes.GreenYellow;
                            foundObj = true;
                        }

                        SlideScannerWizardHelper.DrawCircle(outImage, "circle", xCenterPixel, yCenterPixel, diam, diam, false, circleBrush, LineDrawStyle.Solid, 8);
                        break;
                    }
                }
            }

            // Disposal runs after the loop whether or not a region qualified.
            imGrey.Dispose();
            a.Dispose();
            img1.Dispose();
            collection.Dispose();

            return foundObj;
        }

        /// <summary>
        /// Measure center of slide
        /// </summary>
        /// <param name="inImage">imageDocument</param>
        /// <param name="outImage">imageDocument for display</param>
        /// <param name="p1X">p1 X-value</param>
        /// <param name="p1Y">p1 Y-value</param>
        /// <param name="p2X">p2 X-value</param>
        /// <param name="p2Y">p2 Y-value</param>
        /// <param name="p3X">p3 X-value</param>
        /// <param name="p3Y">p3 Y-value</param>
        /// <returns>bool ok or not</returns>
        private bool MeasurePreviewCenterXYHCTSlide(ImageDocument inImage, ImageDocument outImage, out double p1X, out double p1Y, out double p2X, out double p2Y, out double p3X, out double p3Y)
        {
            // Looks for marks in two fixed frames of the preview image. Frame 1 must hold exactly
            // two marks, giving the rightmost (p1) and the leftmost (p2); frame 2 must hold one or
            // two, and its rightmost becomes p3. The result is true only if the p1–p2 and p1–p3
            // distances, multiplied by 35.54, lie within 300 of 26461 and 19743. The out values
            // keep partial results when the check fails.
            p1X = p1Y = p2X = p2Y = p3X = p3Y = 0;

            bool ok = false;

            if (inImage != null)
            {
                ImageAccessorCollection collection = inImage.CreateAccessor().Split2d();
                ImageAccessor img1 = collection[0];
                var a = new Analyzer2dData();
                a.SetImageSize(img1, 15);
                var imGrey = a.AddImage("imGrey", img1);
                var funk = new Analyzer2dFunctions(a);
                var iiFunctions = funk.FunctionsImageToRegions;
                var riFunctions = funk.FunctionsRegionsToImage;
                var iiFunctions2 = funk.FunctionsImageToImage;

                // OpenIpp with the cross and 3 runs in place on imGrey before the grey range is
                // measured and the image is thresholded.
                iiFunctions2.OpenIpp(imGrey, imGrey, StructureElementTypes.Cross, 3);

                var reg = new Region2d();
                var regs = new Regions2d("regs", 0);
                regs = a.AddRegions("regs", 2);

                var regionForGreyValueDistribution = new Region2d();
                // The grey range is measured only in the central ninth of the image. For example,
                // a 3000 × 2100 image gives a rectangle at (1000, 700) sized 1000 × 700, which is
                // also outlined in blue.
                regionForGreyValueDistribution.SetRectangle(imGrey.Width / 3, imGrey.Height / 3, imGrey.Width / 3, imGrey.Height / 3);
                SlideScannerWizardHelper.DrawRect(outImage, "exposureframe2", imGrey.Width / 3, imGrey.Height / 3, imGrey.Width / 3, imGrey.Height / 3, string.Empty, Brushes.Blue, LineDrawStyle.DashDot, 4);
                var meas = new Measure2dIntensity(imGrey) { Region = regionForGreyValueDistribution };
                double minVal = meas.IntensityMinimum();
                double maxVal = meas.IntensityMaximum();
                double level = ((maxVal - minVal) / 2) + minVal;

                Log.Info(string.Format("Segmetation Low: {0} High: {1} Level: {2} ", minVal, maxVal, level));

                int maxBit = this.Devices.PreviewCamera.ValidBits;
                // This split uses level as the lower bound and 2^ValidBits − 1 as the upper one;
                // for example, 12 valid bits give 4095. The upper part of the range is split off,
                // the reverse of the 0-to-level bounds in MeasureCenterXY.
                double maxVal2 = Math.Pow(2, maxBit) - 1;

                iiFunctions.SplitBinary(imGrey, regs, level, maxVal2);

                var geometric = a.Measure.Geometric;
                geometric.ScaleX = 1.0;
                geometric.ScaleY = 1.0;

                // search frames of the two groups of rectangles in the preview image
                double frame1Left = 870;
                double frame1Top = 1100;
                double frame1Width = 1530;
                double frame1Height = 350;
                SlideScannerWizardHelper.DrawRect(outImage, "Frame1", frame1Left, frame1Top, frame1Width, frame1Height, string.Empty, Brushes.Green, LineDrawStyle.Dot, 3);

                double frame2Left = 1670;
                double frame2Top = 520;
                double frame2Width = 730;
                double frame2Height = 350;
                SlideScannerWizardHelper.DrawRect(outImage, "Frame2", frame2Left, frame2Top, frame2Width, frame2Height, string.Empty, Brushes.Green, LineDrawStyle.Dot, 3);

                geometric.Frame.FrameMode = FrameMode.Outside;

                // create field for saving measurement results
                var pz = new double[regs.Count, 3];

                // The start values let the first accepted mark win each comparison. p1X starts at
                // 0, so any positive x beats it. p2X starts at the image height, so a mark with a
                // smaller x replaces it. p3X starts at 0 like p1X.
                p1X = 0;
                p1Y = 0;
                p2X = imGrey.Height;
                p2Y = 0;
                p3X = 0;
                p3Y = imGrey.Height;

                // now use regions to measure things
                int cntRect1 = 0;
                int cntRect2 = 0;
                int i1Obj = 0;
                for (int i = 0; i < regs.Count; i++)
                {
                    // On cancel the method returns at once with ok still false.
                    if (SlideScannerWizardHelper.Cancel)
                    {
                        imGrey.Dispose();
                        a.Dispose();
                        img1.Dispose();
                        collection.Dispose();
                        return ok;
                    }

                    Log.Info(string.Format("Regs Nr: {0} Reg Nr: {1} ", regs.Count, i));
                    reg = regs[i];
                    geometric.Frame.FrameMode = FrameMode.Outside;

                    geometric.Region = reg;
                    double bLeft = geometric.BoundLeft1();
                    double bTop = geometric.BoundTop1();
                    double bRight = geometric.BoundRight1();
                    double bBottom = geometric.BoundBottom1();

                    double xCenterPixel = geometric.CenterX1();
                    double yCenterPixel = geometric.CenterY1();
                    double area2 = geometric.AreaF1();

                    // regions inside frame 1
                    if (bLeft > frame1Left && bTop > frame1Top && bRight < frame1Left + frame1Width && bBottom < frame1Top + frame1Height)
                    {
                        // A region counts for frame 1 only if its bounding box lies strictly
                        // inside frame 1. Its convex area times 35.54² must lie between 700000 and
                        // 970000, and its bounding height and width times 35.54 between 850 and
                        // 1000. Example: a 26 × 26 px box gives 924 for each, and a convex area of
                        // 650 px gives about 821000, which passes.
                        double convArea = geometric.AreaConvex1();

                        var A = convArea * 35.54 * 35.54;
                        var height = geometric.BoundHeight1() * 35.54;
                        var width = geometric.BoundWidth1() * 35.54;
                        Log.Info(string.Format("Region in Frame Area: {0} Height: {1} Width: {2}  ", convArea, height, width));
                        if (A > 700000 && A < 970000 && height > 850 && height < 1000 && width > 850 && width < 1000)
                        {
                            cntRect1++;
                            Log.Info(string.Format("Valid Region in Frame Area: {0} Height: {1} Width: {2}  ", convArea, height, width));
                            var s = "obj" + i;
                            SlideScannerWizardHelper.DrawRect(outImage, s, xCenterPixel - 12.5, yCenterPixel - 12.5, 25, 25, string.Empty, Brushes.Green, LineDrawStyle.Solid, 2);

                            SlideScannerWizardHelper.DrawCenterX(outImage, "x" + i1Obj, xCenterPixel, yCenterPixel, 80, Brushes.Red, 2);
                            SlideScannerWizardHelper.DrawCenterY(outImage, "y" + i1Obj, xCenterPixel, yCenterPixel, 80, Brushes.Red, 2);

                            // p1 keeps the largest x and p2 the smallest x among the frame-1
                            // marks. With exactly two marks at different x, each point is one of
                            // the two marks.
                            if (xCenterPixel > p1X)
                            {
                                p1X = xCenterPixel;
                                p1Y = yCenterPixel;
                            }

                            if (xCenterPixel < p2X)
                            {
                                p2X = xCenterPixel;
                                p2Y = yCenterPixel;
                            }

                            // Both frames share i1Obj, so the crosshair names stay unique across
                            // them.
                            i1Obj++;
                        }
                    }

                    // regions inside frame 2
                    if (bLeft > frame2Left && bTop > frame2Top && bRight < frame2Left + frame2Width && bBottom < frame2Top + frame2Height)
                    {
                        // Frame 2 uses the same factor and limits. Accepted marks are also stored
                        // in pz at index i1Obj, and the mark with the largest x becomes p3.
                        var convArea = geometric.AreaConvex1();

                        double factor = 35.54;
                        double sizeA = convArea * factor * factor;
                        var height = geometric.BoundHeight1() * factor;
                        var width = geometric.BoundWidth1() * factor;
                        Log.Info(string.Format("Region in Frame Area: {0} Height: {1} Width: {2}  ", convArea, height, width));
                        if (sizeA > 700000 && sizeA < 970000 && height > 850 && height < 1000 && width > 850 && width < 1000)
                        {
                            cntRect2++;
                            Log.Info(string.Format("Valid Region in Frame Area: {0} Height: {1} Width: {2}  ", convArea, height, width));
                            var s = "obj" + i;
                            SlideScannerWizardHelper.DrawRect(outImage, s, xCenterPixel - 12.5, yCenterPixel - 12.5, 25, 25, string.Empty, Brushes.Green, LineDrawStyle.Solid, 2);

                            SlideScannerWizardHelper.DrawCenterX(outImage, "x" + i1Obj, xCenterPixel, yCenterPixel, 80, Brushes.Red, 2);
                            SlideScannerWizardHelper.DrawCenterY(outImage, "y" + i1Obj, xCenterPixel, yCenterPixel, 80, Brushes.Red, 2);
                            pz[i1Obj, 0] = xCenterPixel;
                            pz[i1Obj, 1] = yCenterPixel;
                            pz[i1Obj, 2] = area2;

                            if (xCenterPixel > p3X)
                            {
                                p3X = xCenterPixel;
                                p3Y = yCenterPixel;
                            }

                            i1Obj++;
                        }
                    }
                }

                // Process created test results
                if ((cntRect1 == 2) && (cntRect2 > 0) && (cntRect2 < 3))
                {
                    // Exactly two frame-1 marks and one or two frame-2 marks are needed. Example:
                    // a p1–p2 distance of 745 px gives 745 × 35.54 ≈ 26477, which is 16 away from
                    // 26461 and passes the limit of 300.
                    double Difx1 = Math.Abs(p1X - p2X);
                    double Dify1 = Math.Abs(p1Y - p2Y);
                    double tolVerti = 26461; // Result should be in tolerance of base value
                    double distPixelVerti = Math.Sqrt((Difx1 * Difx1) + (Dify1 * Dify1)) * 35.54;
                    double newVertDistance = Math.Abs(tolVerti - distPixelVerti);

                    double Difx2 = Math.Abs(p1X - p3X);
                    double Dify2 = Math.Abs(p1Y - p3Y);
                    double tolHoriz = 19743; // Result should be in tolerance of base value
                    double distPixelsHorz = Math.Sqrt((Difx2 * Difx2) + (Dify2 * Dify2)) * 35.54;
                    double newHorzDistance = Math.Abs(tolHoriz - distPixelsHorz);

                    if ((newVertDistance > 300) || (newHorzDistance > 300))
                    {
                        ok = false;
                    }
                    else
                    {
                        // On success the three points are labelled A01, A29 and V01 beside them.
                        // On failure no labels are drawn and ok stays false.
                        SlideScannerWizardHelper.DrawText(outImage, "P1", p1X + 20, p1Y, 60, Brushes.Blue, Brushes.WhiteSmoke, "A01");
                        SlideScannerWizardHelper.DrawText(outImage, "p2", p2X + 20, p2Y, 60, Brushes.Blue, Brushes.WhiteSmoke, "A29");
                        SlideScannerWizardHelper.DrawText(outImage, "p3", p3X + 20, p3Y, 60, Brushes.Blue, Brushes.WhiteSmoke, "V01");
                        ok = true;
                    }
                }

                imGrey.Dispose();
                a.Dispose();
                img1.Dispose();
                collection.Dispose();
            }

            return ok;
        }

        /// <summary>
        /// Measure slide center HCT
        /// </summary>
        /// <param name="inImage">image to be evaluated</param>
        /// <param name="outImage">image to be displayed with annotation</param>
        /// <param name="mode">1 draws annotations</param>
        /// <param name="xC">x center of detected circle</param>
        /// <param name="yC">y center of detected circle</param>
        private void MeasureCenterXYRotation(ImageDocument inImage, ImageDocument outImage, int mode, out double xC, out double yC)
        {
            // Locks on this instance for the whole body, so calls on the same instance run one at
            // a time. Finds large, compact, round regions and reports the centre of the last one,
            // because the loop has no break; objectWidth takes that region's bound width. The out
            // values stay 0 if no region qualifies or the image is null.
            Monitor.Enter(this);
            xC = 0;
            yC = 0;

            if (inImage != null)
            {
                ImageAccessorCollection collection = inImage.CreateAccessor().Split2d();
                ImageAccessor img1 = collection[0];
                var a = new Analyzer2dData();
                a.SetImageSize(img1, 0);
                var imGrey = a.AddImage("imGrey", img1);
                var functions = new Analyzer2dFunctions(a);

                var iiFunctions = functions.FunctionsImageToRegions;

                var reg = new Region2d();
                var regs1 = new Regions2d("regs", 0);
                regs1 = a.AddRegions("regs", 2);
                var regionForGreyValueDistribution = new Region2d();
                regionForGreyValueDistribution.SetRectangle(0, 0, imGrey.Width, imGrey.Height);
                var meas = new Measure2dIntensity { Image = imGrey, Region = regionForGreyValueDistribution };
                double minVal = meas.IntensityMinimum();
                double maxVal = meas.IntensityMaximum();
                double level = ((maxVal - minVal) / 2) + minVal;
                // The midpoint threshold matches MeasureCenterXY, but the image size is set with 0
                // instead of 15 and no median filter runs first.
                iiFunctions.SplitBinary(imGrey, regs1, 0, Convert.ToInt32(level));

                var geometric = a.Measure.Geometric;

                for (int i = 0; i < regs1.Count; i++)
                {
                    reg = regs1[i];
                    if (geometric.Frame.IsInsideImage(reg))
                    {
                        // Every region is measured with Scaling's factors; there is no mode switch
                        // as in MeasureCenterXY.
                        geometric.ScaleX = Scaling.ScaleX;
                        geometric.ScaleY = Scaling.ScaleY;
                        geometric.Region = reg;

                        double area = geometric.Area1();
                        double convArea = geometric.AreaConvex1();
                        double area2 = geometric.AreaF1();
                        double xCenterPixel = geometric.CenterX();
                        double yCenterPixel = geometric.CenterY();
                        double xCenter = geometric.CenterX1();
                        double yCenter = geometric.CenterY1();

                        double remWidth = geometric.BoundWidth1();
                        double remHeight = geometric.BoundHeight1();
                        double convPerimeter = geometric.PerimeterConvex1();
                        double radiusFit = Math.Sqrt(area2 / Math.PI);
                        double circular = (4.0 * area * Math.PI) / (convPerimeter * convPerimeter);

                        // There are three tests: area over 20000, area over 90 % of the convex
                        // area, and circularity over 0.9. Example: area 30000 with convex area
                        // 31000 passes the second test, since 30000 > 27900.
                        if (area > 20000 && area > 0.9 * convArea && circular > 0.9)
                        {
                            // Only mode 1 clears and redraws the annotations; other modes just
                            // measure.
                            if (mode == 1)
                            {
                                SolidColorBrush brush = Brushes.Lime;

                                SlideScannerWizardHelper.RemoveAllAnnotations(outImage);
                                SlideScannerWizardHelper.DrawCircle(outImage, "circle", xCenter, yCenter, radiusFit * 2, radiusFit * 2, false, brush, LineDrawStyle.Solid, 4);
                                SlideScannerWizardHelper.DrawCenterX(outImage, "x", xCenter, yCenter, 80, Brushes.Red, 2);
                                SlideScannerWizardHelper.DrawCenterY(outImage, "y", xCenter, yCenter, 80, Brushes.Red, 2);
                            }

                            this.objectWidth = remWidth;
                            // xC and yC come from CenterX and CenterY, while the drawings use
                            // CenterX1 and CenterY1.
                            xC = xCenterPixel;
                            yC = yCenterPixel;
                        }
                    }
                }

                imGrey.Dispose();
                a.Dispose();
                img1.Dispose();
                collection.Dispose();
            }

            Monitor.Exit(this);
        }

        /// <summary>
        /// Measure center of preview slide
        /// </summary>
        /// <param name="inImage">inImage</param>
        /// <param name="outImage">outImage</param>
        /// <param name="scXY">scXY</param>
        /// <param name="p1">p1</param>
        /// <param name="p2">p2</param>
        /// <param name="p3">p3</param>
        /// <returns>ok or false</returns>
        private bool MeasurePreviewCenterXYCalSlide(ImageDocument inImage, ImageDocument outImage, out double scXY, out Vector p1, out Vector p2, out Vector p3)
        {
            // Finds small round marks in a fixed preview frame and needs exactly four of them. p3
            // is the leftmost, p4 the rightmost, p1 the rightmost of the rest and p2 the leftmost
            // of the rest. The p3–p4 distance sets scXY, and the result is true only if the p3–p1
            // and p1–p2 distances times scXY are each within 1 % of their reference values. scXY
            // stays -1 unless four marks are found.
            bool ok = false;
            scXY = -1;
            p1 = new Vector(0, 0);
            p2 = new Vector(0, 0);
            p3 = new Vector(0, 0);
            Vector p4 = new Vector(0, 0);
            if (inImage != null)
            {
                ImageAccessorCollection collection = inImage.CreateAccessor().Split2d();
                ImageAccessor img1 = collection[0];
                var a = new Analyzer2dData();
                a.SetImageSize(img1, 15);
                var imGrey = a.AddImage("imGrey", img1);
                var funk = new Analyzer2dFunctions(a);
                var iiFunctions = funk.FunctionsImageToRegions;

                var reg = new Region2d();
                var regs = new Regions2d("regs", 0);
                regs = a.AddRegions("regs", 2);

                var regionForGreyValueDistribution = new Region2d();
                // The grey range comes from the centre of the image: the rectangle starts at a
                // quarter of the width and height and spans half of each.
                regionForGreyValueDistribution.SetRectangle(imGrey.Width / 4, imGrey.Height / 4, imGrey.Width / 2, imGrey.Height / 2);
                var meas = new Measure2dIntensity(imGrey) { Region = regionForGreyValueDistribution };
                double minVal = meas.IntensityMinimum();
                double maxVal = meas.IntensityMaximum();
                // The level sits a quarter of the way up the range, so minimum 20 and maximum 220
                // give 70, lower than the midpoint used elsewhere. SplitBinary gets the bounds 0
                // and this level without rounding.
                double level = ((maxVal - minVal) / 4) + minVal; // low values mean maybe more detection but more noice around

                Log.Info(string.Format("Segmetation Low: {0} High: {1} Level: {2} ", minVal, maxVal, level));
                iiFunctions.SplitBinary(imGrey, regs, 0, level);

                var geometric = a.Measure.Geometric;
                geometric.ScaleX = 1.0;
                geometric.ScaleY = 1.0;

                // search frame of the circular marks in the preview image
                int frameLeft = 830;
                int frameTop = 581;
                int frameWidth = 1040;
                int frameHeight = 750;
                SlideScannerWizardHelper.DrawRect(outImage, "Test", frameLeft, frameTop, frameWidth, frameHeight, string.Empty, Brushes.Red, LineDrawStyle.Dot, 3);

                geometric.Frame.FrameMode = FrameMode.Outside;

                int cnt1 = 0;
                double minX = imGrey.Width;
                double maxX = 0;
                // pz has one row per region, which is enough for every accepted mark. Column 0
                // holds x, column 1 y and column 2 the convex area; the second pass reads only x
                // and y.
                var pz = new double[regs.Count, 3];
                for (int i = 0; i < regs.Count; i++)
                {
                    reg = regs[i];
                    geometric.Frame.FrameMode = FrameMode.Outside;
                    geometric.Region = reg;
                    // The frame test uses AcpX and AcpY, while the drawings and stored points use
                    // CenterX1 and CenterY1.
                    double acpX = geometric.AcpX();
                    double acpY = geometric.AcpY();
                    double xCenterPixel = geometric.CenterX1();
                    double yCenterPixel = geometric.CenterY1();
                    double convArea = geometric.AreaConvex1();
                    double convPerimeter = geometric.PerimeterConvex1();
                    double radius = Math.Sqrt(convArea / Math.PI);
                    double area = geometric.Area1();
                    double circular = (4.0 * area * Math.PI) / (convPerimeter * convPerimeter);

                    if (acpX > frameLeft && acpY > frameTop && acpX < frameWidth + frameLeft && acpY < frameHeight + frameTop)
                    {
                        var sorg = geometric.AreaConvex1();
                        // A mark needs a convex area between 70 and 800 px and circularity above
                        // 0.8. The drawing radius comes from the convex area; for example, 314 px
                        // gives a radius of about 10.
                        if (sorg > 70 && sorg < 800 && circular > 0.8)
                        {
                            string s = "obj" + i;
                            SlideScannerWizardHelper.DrawCircle(outImage, s, xCenterPixel, yCenterPixel, radius * 2, radius * 2, true, Brushes.Red, LineDrawStyle.Solid, 1);

                            SlideScannerWizardHelper.DrawCenterX(outImage, "x" + cnt1, xCenterPixel, yCenterPixel, 80, Brushes.Red, 1);
                            SlideScannerWizardHelper.DrawCenterY(outImage, "y" + cnt1, xCenterPixel, yCenterPixel, 80, Brushes.Red, 1);

                            pz[cnt1, 0] = xCenterPixel;
                            pz[cnt1, 1] = yCenterPixel;
                            pz[cnt1, 2] = convArea;

                            // leftmost mark
                            if (xCenterPixel < minX)
                            {
                                minX = xCenterPixel;
                                p3.X = xCenterPixel;
                                p3.Y = yCenterPixel;
                            }

                            // rightmost mark
                            if (xCenterPixel > maxX)
                            {
                                maxX = xCenterPixel;
                                p4.X = xCenterPixel;
                                p4.Y = yCenterPixel;
                            }

                            cnt1++;
                        }
                    }
                }

                // Any count other than exactly four, whether more or fewer, fails and shows the
                // cleaning message instead.
                if (cnt1 == 4)
                {
                    // remaining marks: p1 is the rightmost apart from p4, p2 the leftmost apart from p3
                    maxX = 0;
                    // The second pass matches on x alone: p1 skips the mark whose x equals p4's,
                    // and p2 skips the one whose x equals p3's. minX restarts at p4.X, so p2 must
                    // lie to the left of the rightmost mark.
                    minX = p4.X;
                    for (int j = 0; j < 4; j++)
                    {
                        if (pz[j, 0] != p4.X && pz[j, 0] > maxX)
                        {
                            maxX = pz[j, 0];
                            p1.X = pz[j, 0];
                            p1.Y = pz[j, 1];
                        }

                        if (pz[j, 0] != p3.X && pz[j, 0] < minX)
                        {
                            minX = pz[j, 0];
                            p2.X = pz[j, 0];
                            p2.Y = pz[j, 1];
                        }
                    }

                    SlideScannerWizardHelper.DrawText(outImage, "p1", p1.X + 25, p1.Y + 25, 60, Brushes.Green, Brushes.Transparent, "P1");
                    SlideScannerWizardHelper.DrawText(outImage, "p2", p2.X + 25, p2.Y + 25, 60, Brushes.Green, Brushes.Transparent, "P2");
                    SlideScannerWizardHelper.DrawText(outImage, "p3", p3.X + 25, p3.Y + 25, 60, Brushes.Green, Brushes.Transparent, "P3");
                    SlideScannerWizardHelper.DrawText(outImage, "p4", p4.X + 25, p4.Y + 25, 60, Brushes.Green, Brushes.Transparent, "(P4)");
                    SlideScannerWizardHelper.DrawText(outImage, "line", (p3.X - p4.X) / 2 + p4.X, (p3.Y - p4.Y) / 2 + p4.Y - 50, 50, Brushes.Green, Brushes.Transparent, "Scaling Reference");

                    SlideScannerWizardHelper.DrawLine(outImage, "line", p3.X, p3.Y, p4.X, p4.Y, 1, string.Empty, Brushes.Red, 48);

                    // scaling reference between p3 and p4
                    double dist1X = p3.X - p4.X;
                    double dist1Y = p3.Y - p4.Y;
                    double distCoordHor = Math.Sqrt(dist1X * dist1X + dist1Y * dist1Y);
                    // scXY makes the p3–p4 pixel distance equal to sqrt(901000000) ≈ 30016.6; a
                    // distance of 1000 px gives scXY ≈ 30.02.
                    double tol1 = Math.Sqrt(901.0 * 1000 * 1000);
                    scXY = tol1 / distCoordHor;
                    double tol2 = Math.Sqrt(465.25 * 1000 * 1000);

                    // check that the marks are found in a calibration slide
                    double dif1X = Math.Abs(p3.X - p1.X);
                    double dif1Y = Math.Abs(p3.Y - p1.Y);
                    double drf1X = Math.Sqrt(dif1X * dif1X + dif1Y * dif1Y) * scXY;
                    // Two reference values are used: tol2 = sqrt(465250000) ≈ 21569.7 for the
                    // p3–p1 distance and drf2 = sqrt(250) × 1000 ≈ 15811.4 for p1–p2.
                    double drf2 = Math.Sqrt(250.0) * 1000;
                    dif1X = Math.Abs(p1.X - p2.X);
                    dif1Y = Math.Abs(p1.Y - p2.Y);
                    double drfX = Math.Sqrt(dif1X * dif1X + dif1Y * dif1Y) * scXY;
                    double diff1 = tol2 - drf1X;
                    // r1 and r2 are signed percentage deviations from those references. Example: a
                    // p1–p2 distance of 530 px with scXY 30 gives 15900, so r2 = 100 × (15811.4 −
                    // 15900) / 15811.4 ≈ −0.56, which is within the limit.
                    double r1 = (100 * diff1) / tol2;
                    double diff2 = drf2 - drfX;
                    double r2 = (100 * diff2) / drf2;

                    // deviation must be below 1 percent
                    if (Math.Abs(r1) > 1 | Math.Abs(r2) > 1)
                    {
                        ok = false;
                    }
                    else
                    {
                        ok = true;
                    }
                }
                else
                {
                    // mainly visibility
                    string s = string.Format("please clean the calibration slide !");
                    SlideScannerWizardHelper.MessageToImage(outImage, s, SlideScannerWizardHelper.MessageType.Info);
                    ok = false;
                }

                imGrey.Dispose();
                a.Dispose();
                img1.Dispose();
                collection.Dispose();
            }

            return ok;
        }

        /// <summary>
        /// Measure live image
        /// </summary>
        /// <param name="inImage">inImage from camera</param>
        /// <param name="outImage">outImage from live</param>
        /// <param name="mode">measure mode; Rotation draws rotation annotations</param>
        /// <param name="xCenterPixel">center x</param>
        /// <param name="yCenterPixel">center y</param>
        /// <param name="diamPix">diameter in Pixels</param>
        internal void MeasureImageLRotation(ImageDocument inImage, ImageDocument outImage, LiveMeasureMode mode, out double xCenterPixel, out double yCenterPixel, out double diamPix)
        {
            // cntImages is incremented first. The method then finds the first large, compact,
            // round region and returns its centre and an equivalent diameter. It also computes an
            // angle from the fixed start point (xStart, yStart) to that centre into rotation,
            // rotationDeg and OpticArray.Rotation. The out values stay 0 when no region qualifies,
            // and the rotation fields then keep their earlier values.
            this.cntImages++;
            xCenterPixel = 0;
            yCenterPixel = 0;
            diamPix = 0;

            ImageAccessorCollection collection = inImage.CreateAccessor().Split2d();
            ImageAccessor img1 = collection[0];
            var a = new Analyzer2dData();
            a.SetImageSize(img1, 0);
            var imGrey = a.AddImage("imGrey", img1);
            var functions = new Analyzer2dFunctions(a);

            var iiFunctions = functions.FunctionsImageToRegions;
            var riFunctions = functions.FunctionsRegionsToImage;
            var reg = new Region2d();
            var regs = new Regions2d("regs", 0);
            regs = a.AddRegions("regs", 2);
            var regionForGreyValueDistribution = new Region2d();
            regionForGreyValueDistribution.SetRectangle(0, 0, imGrey.Width, imGrey.Height);
            var meas = new Measure2dIntensity { Image = imGrey, Region = regionForGreyValueDistribution };
            double minVal = meas.IntensityMinimum();
            double maxVal = meas.IntensityMaximum();

            double level = ((maxVal - minVal) / 2) + minVal;
            iiFunctions.SplitBinary(imGrey, regs, 0, Convert.ToInt32(level));

            riFunctions.LabelRegions(regs, imGrey, 12000);   // 12000 Area

            var geometric = a.Measure.Geometric;
            for (int i = 0; i < regs.Count; i++)
            {
                reg = regs[i];
                if (geometric.Frame.IsInsideImage(reg))
                {
                    geometric.ScaleX = Scaling.ScaleX;
                    geometric.ScaleY = Scaling.ScaleY;
                    geometric.Region = reg;

                    double area = geometric.Area1();
                    double convArea = geometric.AreaConvex1();
                    double xCenter = geometric.CenterX1();
                    double yCenter = geometric.CenterY1();
                    double width = geometric.BoundWidth1();
                    double height = geometric.BoundHeight1();
                    double convPerimeter = geometric.PerimeterConvex1();
                    double circular = (4.0 * area * Math.PI) / (convPerimeter * convPerimeter);

                    // The three limits match MeasureCenterXYRotation, but here the loop breaks at
                    // the first match.
                    if (area > 20000 && area > 0.9 * convArea && circular > 0.9)
                    {
                        // diamPix is the diameter of a disc with the convex area; 31416 gives 200.
                        diamPix = 2 * Math.Sqrt(geometric.AreaConvex1() / Math.PI);

                        // rotation of the traverse
                        if (this.movedLeft != 0)
                        {
                            // Example: centre (1200, 250) gives yDiff −50 and xDiff −1000, so
                            // Atan(0.05) ≈ 0.04996 rad ≈ 2.86°. Atan takes a single ratio, so the
                            // angle stays within ±90°. An xDiff of 0 gives ±90°, or NaN when yDiff
                            // is 0 as well.
                            double yDiff = this.yStart - yCenter;
                            double xDiff = this.xStart - xCenter;
                            this.rotation = Math.Atan(yDiff / xDiff);
                            this.rotationDeg = this.rotation * 180 / Math.PI;
                            OpticArray.Rotation = this.rotation;
                        }

                        if (mode == LiveMeasureMode.Rotation)
                        {
                            // Format "##0.00" shows at least one integer digit and two decimals,
                            // for example 2.86 degree. The counter is drawn with "0.0", for
                            // example 12.0.
                            string rotStr = this.rotationDeg.ToString("##0.00") + " degree";
                            SlideScannerWizardHelper.DrawLine(outImage, "rot", imGrey.Width / 2, imGrey.Height / 2, xCenter, yCenter, 2, rotStr, Brushes.LimeGreen, 48);
                            SlideScannerWizardHelper.DrawCircle(outImage, "circle", xCenter, yCenter, width, height, false, Brushes.LightGreen, LineDrawStyle.Solid, 2);
                            SlideScannerWizardHelper.DrawText(outImage, "cnt", 500, 30, 30, Brushes.Gold, Brushes.Indigo, this.cntImages.ToString("0.0"));
                        }
                        else if (mode == LiveMeasureMode.Default)
                        {
                            // Default mode clears the annotations; any other mode except Rotation
                            // leaves them as they are.
                            SlideScannerWizardHelper.RemoveAllAnnotations(outImage);
                        }

                        this.objectWidth = width;
                        xCenterPixel = xCenter;
                        yCenterPixel = yCenter;
                        break;
                    }
                }
            }

            imGrey.Dispose();
            a.Dispose();
            img1.Dispose();
            collection.Dispose();
        }

        #region EventHandler for KillEvent
        /// <summary>
        /// Remove circle detection after a short delay.
        /// </summary>
        private void KillEventTimer()
        {
            // Each call creates a new DispatcherTimer and stores it in the field, replacing the
            // earlier reference. The tick fires on the dispatcher of the creating thread once the
            // 300 ms interval has passed.
            this.timer = new System.Windows.Threading.DispatcherTimer();
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            // Removing the handler from a brand-new timer finds nothing to remove, so the
            // following += attaches exactly one handler.
            this.timer.Tick -= KillEventTimer_Tick;
            this.timer.Tick += KillEventTimer_Tick;
            this.timer.Start();
        }

        /// <summary>
        /// Remove circle detection when the timer ticks
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void KillEventTimer_Tick(object sender, EventArgs e)
        {
            // When the wizard is cancelled, the tick handler is detached and the timer stopped,
            // and the stage subscription is left as it is. Otherwise the stage handler is
            // removed, the tick handler detached and the timer stopped, so the tick runs once.
            if (SlideScannerWizardHelper.Cancel)
            {
                this.timer.Tick -= KillEventTimer_Tick;
                this.timer.Stop();
            }
            else
            {
                this.Devices.Stage.ActualPositionSettled -= this.Stage_ActualPositionSettled;
                timer.Tick -= KillEventTimer_Tick;
                timer.Stop();
            }
        }
        #endregion

        /// <summary>
        /// Get CDRom name
        /// </summary>
        /// <returns>return CD drive letter</returns>
        private string GetCdRom()
        {
            // Drives are checked in the order DriveInfo.GetDrives returns them, and the first
            // CD-ROM or removable drive wins, whichever comes first. Its Name is a drive root
            // ending in a backslash, which Path.Combine joins correctly. If neither kind is
            // present, the fixed D:\ root is returned.
            var dics = DriveInfo.GetDrives();
            foreach (var dic in dics)
            {
                if (dic.DriveType == DriveType.CDRom)
                {
                    return dic.Name;
                }

                // for testing
                if (dic.DriveType == DriveType.Removable)
                {
                    return dic.Name;
                }
            }

            // does not exist in general, test only!!
            return @"D:\";
        }

        /// <summary>
        /// Import Slide Config Data from Slide Calibrater
        /// </summary>
        /// <param name="userSelect">select by user or not</param>
        /// <returns>ok or not</returns>
        internal bool ImportSlideCalibrationFile(bool userSelect)
        {
            // GetCdRom is called twice, and each call enumerates the drives again. The subfolder
            // under the drive becomes the start folder only if it exists; otherwise the drive root
            // is used.
            string initCdDir = this.GetCdRom();

            string initCdDir35mm = Path.Combine(this.GetCdRom(), @"HCT Reference Data\Fuji 35 Trans");
            if (Directory.Exists(initCdDir35mm))
            {
                initCdDir = initCdDir35mm;
            }

            // later distinguish between file transfer modi
            string fileName = Path.Combine(initCdDir, @"6760-6789");
            // With userSelect true, the default path is replaced by the dialog's choice, or by
            // null on cancel. With false, the fixed name under initCdDir is kept.
            if (userSelect)
            {
                fileName = this.ShowColorCalibrationFileSelect(initCdDir, @"6760-6789");
            }

            // if user cancels selection, load operation should be completed and step should move on
            if (!File.Exists(fileName))
            {
                // File.Exists returns false for null, so both a cancelled dialog and a missing
                // default file end here with false and nothing copied.
                return false;
            }

            string destFile = this.Wizard.ColorCalibrationFilename;

            // Before copying, SafeCopy keeps the previous profile as a .old file next to the
            // destination.
            SafeCopy(fileName, destFile);

            Log.InfoFormat("Imported color slide profile from {0}", fileName);
            Log.InfoFormat("to {0}", destFile);
            this.StatusMessage = "Color slide profile successfully imported";
            // The wizard is told that HaveColorProfileMessage changed. HaveColorProfile itself
            // checks the file again on its next read.
            this.Wizard.RaisePropertyChanged("HaveColorProfileMessage");
            return true;
        }

        /// <summary>
        /// Let the user select the color calibration file
        /// </summary>
        /// <param name="initialDir">initial directory</param>
        /// <param name="initialFile">initial file name</param>
        /// <returns>selected file or null if cancelled</returns>
        private string ShowColorCalibrationFileSelect(string initialDir, string initialFile)
        {
            // The filter pattern * matches every file name, including names without an extension
            // such as the default 6760-6789. ShowDialog returns a nullable bool, and only true
            // counts as a choice.
            var dialog = new OpenFileDialog
            {
                InitialDirectory = initialDir,
                Multiselect = false,
                FileName = initialFile,
                Filter = "ColorCalibration (*)|*"
            };

            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }

            return null;
        }

        /// <summary>
        /// Safe copy of the file
        /// </summary>
        /// <param name="inFile">in file</param>
        /// <param name="outFile">out file</param>
        private static void SafeCopy(string inFile, string outFile)
        {
            // The steps run in order: create the destination folder if it is missing, turn an
            // existing destination into outFile.old, then copy. File.Move fails when its target
            // exists, so an older .old file is deleted first, with its read-only bit cleared
            // because File.Delete rejects read-only files. Path.GetDirectoryName returns null for
            // a root path, and then no folder is created.
            var dir = Path.GetDirectoryName(outFile);
            if (dir != null && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            if (File.Exists(outFile))
            {
                var outOldFile = outFile + ".old";
                if (File.Exists(outOldFile))
                {
                    FileAttributes attributes = File.GetAttributes(outOldFile);
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        // Only the ReadOnly bit is removed; all other attributes are written back
                        // unchanged.
                        attributes = attributes & ~FileAttributes.ReadOnly;
                        File.SetAttributes(outOldFile, attributes);
                    }

                    File.Delete(outOldFile);
                }

                // Example: profile.dat becomes profile.dat.old, and any earlier profile.dat.old
                // has already been deleted above.
                File.Move(outFile, outOldFile);
            }

            // The copy passes overwrite true, so it also succeeds when no earlier destination
            // existed to be moved away.
            File.Copy(inFile, outFile, true);
        }
    }
}
