// Stand-in for the device host's table of component ids: the id of each device of the microscope, named after its location on the stand ("MTB" and the device name).
namespace Zenlelio.Micro.Devices
{
    public static class ComponentIds
    {
        public static readonly ComponentId AOTF1 = new ComponentId("MTBAOTF1");

        public static readonly ComponentId AOTF1LaserLine1 = new ComponentId("MTBAOTF1LaserLine1");

        public static readonly ComponentId AOTF1LaserLine2 = new ComponentId("MTBAOTF1LaserLine2");

        public static readonly ComponentId AOTF1LaserLine3 = new ComponentId("MTBAOTF1LaserLine3");

        public static readonly ComponentId AOTF1LaserLine4 = new ComponentId("MTBAOTF1LaserLine4");

        public static readonly ComponentId AOTF1LaserLine5 = new ComponentId("MTBAOTF1LaserLine5");

        public static readonly ComponentId AOTF1LaserLine6 = new ComponentId("MTBAOTF1LaserLine6");

        public static readonly ComponentId AOTF2 = new ComponentId("MTBAOTF2");

        public static readonly ComponentId AOTF2LaserLine1 = new ComponentId("MTBAOTF2LaserLine1");

        public static readonly ComponentId AOTF2LaserLine2 = new ComponentId("MTBAOTF2LaserLine2");

        public static readonly ComponentId AOTF2LaserLine3 = new ComponentId("MTBAOTF2LaserLine3");

        public static readonly ComponentId AOTF2LaserLine4 = new ComponentId("MTBAOTF2LaserLine4");

        public static readonly ComponentId AOTF2LaserLine5 = new ComponentId("MTBAOTF2LaserLine5");

        public static readonly ComponentId AOTF2LaserLine6 = new ComponentId("MTBAOTF2LaserLine6");

        public static readonly ComponentId ApoTome = new ComponentId("MTBApoTome");

        public static readonly ComponentId ApoTomeFocus = new ComponentId("MTBApoTomeFocus");

        public static readonly ComponentId ApoTomePhase = new ComponentId("MTBApoTomePhase");

        public static readonly ComponentId ApoTomeProcessing = new ComponentId("MTBApoTomeProcessing");

        public static readonly ComponentId Autofocus = new ComponentId("MTBAutofocus");

        public static readonly ComponentId BaseportChanger = new ComponentId("MTBBaseportChanger");

        public static readonly ComponentId BeamsplitterChanger = new ComponentId("MTBBeamsplitterChanger");

        public static readonly ComponentId CSUControl = new ComponentId("MTBCSUControl");

        public static readonly ComponentId CSUDichroicChanger = new ComponentId("MTBCSUDichroicChanger");

        public static readonly ComponentId CSUFilterChangerLeft = new ComponentId("MTBCSUFilterChangerLeft");

        public static readonly ComponentId CSUFilterChangerTop = new ComponentId("MTBCSUFilterChangerTop");

        public static readonly ComponentId CSULaserLine1 = new ComponentId("MTBCSULaserLine1");

        public static readonly ComponentId CSULaserLine2 = new ComponentId("MTBCSULaserLine2");

        public static readonly ComponentId CSULaserLine3 = new ComponentId("MTBCSULaserLine3");

        public static readonly ComponentId CSULaserLine4 = new ComponentId("MTBCSULaserLine4");

        public static readonly ComponentId CSULaserLine5 = new ComponentId("MTBCSULaserLine5");

        public static readonly ComponentId CSULaserLine6 = new ComponentId("MTBCSULaserLine6");

        public static readonly ComponentId CSULaserPort = new ComponentId("MTBCSULaserPort");

        public static readonly ComponentId CSUPortChanger = new ComponentId("MTBCSUPortChanger");

        public static readonly ComponentId CSUShutter = new ComponentId("MTBCSUShutter");

        public static readonly ComponentId CSUSpinningDisk = new ComponentId("MTBCSUSpinningDisk");

        public static readonly ComponentId CameraAdapterCameraPortChangerFront = new ComponentId("MTBCameraAdapterCameraPortChangerFront");

        public static readonly ComponentId CameraAdapterCameraPortChangerLeft = new ComponentId("MTBCameraAdapterCameraPortChangerLeft");

        public static readonly ComponentId CameraPortChanger = new ComponentId("MTBCameraPortChanger");

        public static readonly ComponentId Colibri = new ComponentId("MTBColibri");

        public static readonly ComponentId CondenserContrastChanger = new ComponentId("MTBCondenserContrastChanger");

        public static readonly ComponentId CondenserFocus = new ComponentId("MTBCondenserFocus");

        public static readonly ComponentId CondenserFrontLensChanger = new ComponentId("MTBCondenserFrontLensChanger");

        public static readonly ComponentId DL450BestModeOnOffChanger = new ComponentId("MTBDL450BestModeOnOffChanger");

        public static readonly ComponentId DL450ContrastChanger = new ComponentId("MTBDL450ContrastChanger");

        public static readonly ComponentId DL450Lamp = new ComponentId("MTBDL450Lamp");

        public static readonly ComponentId DiracLaser1 = new ComponentId("MTBDiracLaser1");

        public static readonly ComponentId DiracLaser2 = new ComponentId("MTBDiracLaser2");

        public static readonly ComponentId DiracLaser3 = new ComponentId("MTBDiracLaser3");

        public static readonly ComponentId DiracLaser4 = new ComponentId("MTBDiracLaser4");

        public static readonly ComponentId DiracLaser5 = new ComponentId("MTBDiracLaser5");

        public static readonly ComponentId DiracLaser6 = new ComponentId("MTBDiracLaser6");

        public static readonly ComponentId DiracLaserMirror = new ComponentId("MTBDiracLaserMirror");

        public static readonly ComponentId DoubleCameraAdapter = new ComponentId("MTBDoubleCameraAdapter");

        public static readonly ComponentId DoubleCameraAdapterChanger = new ComponentId("MTBDoubleCameraAdapterChanger");

        public static readonly ComponentId EmissionFilterChanger = new ComponentId("MTBEmissionFilterChanger");

        public static readonly ComponentId ExcitationFilterChanger = new ComponentId("MTBExcitationFilterChanger");

        public static readonly ComponentId ExtLamp = new ComponentId("MTBExtLamp");

        public static readonly ComponentId ExternalFilterwheelSideportChangerLeft = new ComponentId("MTBExternalFilterwheelSideportChangerLeft");

        public static readonly ComponentId ExternalFilterwheelSideportChangerRight = new ComponentId("MTBExternalFilterwheelSideportChangerRight");

        public static readonly ComponentId ExternalFilterwheelTubeTop = new ComponentId("MTBExternalFilterwheelTubeTop");

        public static readonly ComponentId FLAttenuator = new ComponentId("MTBFLAttenuator");

        public static readonly ComponentId FLLEDShutter = new ComponentId("MTBFLLEDShutter");

        public static readonly ComponentId FRAPLaserLine1 = new ComponentId("MTBFRAPLaserLine1");

        public static readonly ComponentId FRAPLaserLine2 = new ComponentId("MTBFRAPLaserLine2");

        public static readonly ComponentId FRAPLaserLine3 = new ComponentId("MTBFRAPLaserLine3");

        public static readonly ComponentId FRAPLaserLine4 = new ComponentId("MTBFRAPLaserLine4");

        public static readonly ComponentId FRAPLaserLine5 = new ComponentId("MTBFRAPLaserLine5");

        public static readonly ComponentId FRAPLaserLine6 = new ComponentId("MTBFRAPLaserLine6");

        public static readonly ComponentId FRAPLaserPort = new ComponentId("MTBFRAPLaserPort");

        public static readonly ComponentId FluoLamp = new ComponentId("MTBFluoLamp");

        public static readonly ComponentId Focus = new ComponentId("MTBFocus");

        public static readonly ComponentId FocusStabilizer = new ComponentId("MTBFocusStabilizer");

        public static readonly ComponentId HXP120CAN = new ComponentId("MTBHXP120CAN");

        public static readonly ComponentId HXP120Shutter = new ComponentId("MTBHXP120Shutter");

        public static readonly ComponentId HXP120V = new ComponentId("MTBHXP120V");

        public static readonly ComponentId HalfPupilAngleChanger = new ComponentId("MTBHalfPupilAngleChanger");

        public static readonly ComponentId HalfPupilChanger = new ComponentId("MTBHalfPupilChanger");

        public static readonly ComponentId HardwareAutofocus = new ComponentId("MTBHardwareAutofocus");

        public static readonly ComponentId IOCard = new ComponentId("MTBIOCard");

        public static readonly ComponentId Incubation = new ComponentId("MTBIncubation");

        public static readonly ComponentId IncubationAirHeaterChannel = new ComponentId("MTBIncubationAirHeaterChannel");

        public static readonly ComponentId IncubationAirHeaterFan = new ComponentId("MTBIncubationAirHeaterFan");

        public static readonly ComponentId IncubationCO2Channel = new ComponentId("MTBIncubationCO2Channel");

        public static readonly ComponentId IncubationCO2Fan = new ComponentId("MTBIncubationCO2Fan");

        public static readonly ComponentId IncubationCalibrationSensor = new ComponentId("MTBIncubationCalibrationSensor");

        public static readonly ComponentId IncubationHumiditySensor = new ComponentId("MTBIncubationHumiditySensor");

        public static readonly ComponentId IncubationO2Channel = new ComponentId("MTBIncubationO2Channel");

        public static readonly ComponentId IncubationTemperatureChannel1 = new ComponentId("MTBIncubationTemperatureChannel1");

        public static readonly ComponentId IncubationTemperatureChannel2 = new ComponentId("MTBIncubationTemperatureChannel2");

        public static readonly ComponentId IncubationTemperatureChannel3 = new ComponentId("MTBIncubationTemperatureChannel3");

        public static readonly ComponentId IncubationTemperatureChannel4 = new ComponentId("MTBIncubationTemperatureChannel4");

        public static readonly ComponentId IncubationTemperatureSwitch = new ComponentId("MTBIncubationTemperatureSwitch");

        public static readonly ComponentId IncubationTemperatureSwitchChannel1 = new ComponentId("MTBIncubationTemperatureSwitchChannel1");

        public static readonly ComponentId IncubationTemperatureSwitchChannel2 = new ComponentId("MTBIncubationTemperatureSwitchChannel2");

        public static readonly ComponentId InfinitySpacePortChanger = new ComponentId("MTBInfinitySpacePortChanger");

        public static readonly ComponentId LED1 = new ComponentId("MTBLED1");

        public static readonly ComponentId LED1_2 = new ComponentId("MTBLED1_2");

        public static readonly ComponentId LED2 = new ComponentId("MTBLED2");

        public static readonly ComponentId LED2_2 = new ComponentId("MTBLED2_2");

        public static readonly ComponentId LED3 = new ComponentId("MTBLED3");

        public static readonly ComponentId LED3_2 = new ComponentId("MTBLED3_2");

        public static readonly ComponentId LED4 = new ComponentId("MTBLED4");

        public static readonly ComponentId Laser1 = new ComponentId("MTBLaser1");

        public static readonly ComponentId Laser2 = new ComponentId("MTBLaser2");

        public static readonly ComponentId Laser3 = new ComponentId("MTBLaser3");

        public static readonly ComponentId Laser4 = new ComponentId("MTBLaser4");

        public static readonly ComponentId Laser5 = new ComponentId("MTBLaser5");

        public static readonly ComponentId Laser6 = new ComponentId("MTBLaser6");

        public static readonly ComponentId LaserBeamCombiner1 = new ComponentId("MTBLaserBeamCombiner1");

        public static readonly ComponentId LaserBeamCombiner2 = new ComponentId("MTBLaserBeamCombiner2");

        public static readonly ComponentId LaserBeamCombiner3 = new ComponentId("MTBLaserBeamCombiner3");

        public static readonly ComponentId LaserBeamCombiner4 = new ComponentId("MTBLaserBeamCombiner4");

        public static readonly ComponentId LaserBeamCombiner5 = new ComponentId("MTBLaserBeamCombiner5");

        public static readonly ComponentId LaserBeamCombiner6 = new ComponentId("MTBLaserBeamCombiner6");

        public static readonly ComponentId LaserModuleFilterChanger = new ComponentId("MTBLaserModuleFilterChanger");

        public static readonly ComponentId LaserModuleShutter = new ComponentId("MTBLaserModuleShutter");

        public static readonly ComponentId LaserShutter1 = new ComponentId("MTBLaserShutter1");

        public static readonly ComponentId LaserShutter2 = new ComponentId("MTBLaserShutter2");

        public static readonly ComponentId LaserShutter3 = new ComponentId("MTBLaserShutter3");

        public static readonly ComponentId LaserShutter4 = new ComponentId("MTBLaserShutter4");

        public static readonly ComponentId LaserShutter5 = new ComponentId("MTBLaserShutter5");

        public static readonly ComponentId LaserShutter6 = new ComponentId("MTBLaserShutter6");

        public static readonly ComponentId MDSController = new ComponentId("MTBMDSController");

        public static readonly ComponentId Microscope = new ComponentId("MTBMicroscope");

        public static readonly ComponentId MicroscopeManager = new ComponentId("MTBMicroscopeManager");

        public static readonly ComponentId MultiLaser = new ComponentId("MTBMultiLaser");

        public static readonly ComponentId ObjectiveChanger = new ComponentId("MTBObjectiveChanger");

        public static readonly ComponentId OptovarChanger = new ComponentId("MTBOptovarChanger");

        public static readonly ComponentId OtherLampGeneral = new ComponentId("MTBOtherLampGeneral");

        public static readonly ComponentId OtherLampVivaTome = new ComponentId("MTBOtherLampVivaTome");

        public static readonly ComponentId PulseGenerator = new ComponentId("MTBPulseGenerator");

        public static readonly ComponentId RLApertureStop = new ComponentId("MTBRLApertureStop");

        public static readonly ComponentId RLExtFilterChanger = new ComponentId("MTBRLExtFilterChanger");

        public static readonly ComponentId RLExternalFilterwheelLamp = new ComponentId("MTBRLExternalFilterwheelLamp");

        public static readonly ComponentId RLExternalFilterwheelMic = new ComponentId("MTBRLExternalFilterwheelMic");

        public static readonly ComponentId RLExternalShutter = new ComponentId("MTBRLExternalShutter");

        public static readonly ComponentId RLFieldStop = new ComponentId("MTBRLFieldStop");

        public static readonly ComponentId RLFilterChanger1 = new ComponentId("MTBRLFilterChanger1");

        public static readonly ComponentId RLFilterChanger2 = new ComponentId("MTBRLFilterChanger2");

        public static readonly ComponentId RLHalogenLamp = new ComponentId("MTBRLHalogenLamp");

        public static readonly ComponentId RLLampChanger = new ComponentId("MTBRLLampChanger");

        public static readonly ComponentId RLOtherLamp = new ComponentId("MTBRLOtherLamp");

        public static readonly ComponentId RLOtherLampColibri = new ComponentId("MTBRLOtherLampColibri");

        public static readonly ComponentId RLOtherLampLeft = new ComponentId("MTBRLOtherLampLeft");

        public static readonly ComponentId RLOtherLampRight = new ComponentId("MTBRLOtherLampRight");

        public static readonly ComponentId RLPrescanLamp = new ComponentId("MTBRLPrescanLamp");

        public static readonly ComponentId RLShutter = new ComponentId("MTBRLShutter");

        public static readonly ComponentId RTLaserModule = new ComponentId("MTBRTLaserModule");

        public static readonly ComponentId RearportChanger = new ComponentId("MTBRearportChanger");

        public static readonly ComponentId ReflectorChanger = new ComponentId("MTBReflectorChanger");

        public static readonly ComponentId ReflectorChanger2 = new ComponentId("MTBReflectorChanger2");

        public static readonly ComponentId ReoFlLED = new ComponentId("MTBReoFlLED");

        public static readonly ComponentId ReoFlLED2 = new ComponentId("MTBReoFlLED2");

        public static readonly ComponentId ReoRLLamp = new ComponentId("MTBReoRLLamp");

        public static readonly ComponentId ReoTLLamp = new ComponentId("MTBReoTLLamp");

        public static readonly ComponentId SideportChanger = new ComponentId("MTBSideportChanger");

        public static readonly ComponentId SlideScanner = new ComponentId("MTBSlideScanner");

        public static readonly ComponentId SoftwareAutofocus = new ComponentId("MTBSoftwareAutofocus");

        public static readonly ComponentId Specimen = new ComponentId("MTBSpecimen");

        public static readonly ComponentId Stage = new ComponentId("MTBStage");

        public static readonly ComponentId StageAxisX = new ComponentId("MTBStageAxisX");

        public static readonly ComponentId StageAxisY = new ComponentId("MTBStageAxisY");

        public static readonly ComponentId SutterLambdaDG = new ComponentId("MTBSutterLambdaDG");

        public static readonly ComponentId SutterLambdaDGExcitationFilter = new ComponentId("MTBSutterLambdaDGExcitationFilter");

        public static readonly ComponentId SutterLambdaDGShutter = new ComponentId("MTBSutterLambdaDGShutter");

        public static readonly ComponentId SutterLambdaDGTransmissionFilter = new ComponentId("MTBSutterLambdaDGTransmissionFilter");

        public static readonly ComponentId TIRFLaserLine1 = new ComponentId("MTBTIRFLaserLine1");

        public static readonly ComponentId TIRFLaserLine2 = new ComponentId("MTBTIRFLaserLine2");

        public static readonly ComponentId TIRFLaserLine3 = new ComponentId("MTBTIRFLaserLine3");

        public static readonly ComponentId TIRFLaserLine4 = new ComponentId("MTBTIRFLaserLine4");

        public static readonly ComponentId TIRFLaserLine5 = new ComponentId("MTBTIRFLaserLine5");

        public static readonly ComponentId TIRFLaserLine6 = new ComponentId("MTBTIRFLaserLine6");

        public static readonly ComponentId TIRFLaserPort = new ComponentId("MTBTIRFLaserPort");

        public static readonly ComponentId TIRFSlider = new ComponentId("MTBTIRFSlider");

        public static readonly ComponentId TLApertureStop = new ComponentId("MTBTLApertureStop");

        public static readonly ComponentId TLExternalFilterwheel = new ComponentId("MTBTLExternalFilterwheel");

        public static readonly ComponentId TLExternalShutter = new ComponentId("MTBTLExternalShutter");

        public static readonly ComponentId TLFieldStop = new ComponentId("MTBTLFieldStop");

        public static readonly ComponentId TLHalogenLamp = new ComponentId("MTBTLHalogenLamp");

        public static readonly ComponentId TLLampChanger = new ComponentId("MTBTLLampChanger");

        public static readonly ComponentId TLOtherLamp = new ComponentId("MTBTLOtherLamp");

        public static readonly ComponentId TLOtherLampLeft = new ComponentId("MTBTLOtherLampLeft");

        public static readonly ComponentId TLOtherLampRight = new ComponentId("MTBTLOtherLampRight");

        public static readonly ComponentId TLPrescanLamp = new ComponentId("MTBTLPrescanLamp");

        public static readonly ComponentId TLShutter = new ComponentId("MTBTLShutter");

        public static readonly ComponentId TriggerCard = new ComponentId("MTBTriggerCard");

        public static readonly ComponentId TubeShutter = new ComponentId("MTBTubeShutter");

        public static readonly ComponentId TubeVisCamChanger = new ComponentId("MTBTubeVisCamChanger");

        public static readonly ComponentId TwoTVCamerasChanger = new ComponentId("MTBTwoTVCamerasChanger");

        public static readonly ComponentId TwoTVVisCamChanger = new ComponentId("MTBTwoTVVisCamChanger");

        public static readonly ComponentId VivaTome = new ComponentId("MTBVivaTome");

        // The VivaTome's own devices are placed as the first commit names them (device view models, light path
        // mappings, the VivaTome wizard): "MTBElnerioSD62" and the device.

        public static readonly ComponentId VivaTomeCalibrationOnOffChanger = new ComponentId("MTBElnerioSD62CalibrationOnOffChanger");

        public static readonly ComponentId VivaTomeFilterChanger = new ComponentId("MTBElnerioSD62FilterChanger");

        public static readonly ComponentId VivaTomeGridChanger = new ComponentId("MTBElnerioSD62GridChanger");

        public static readonly ComponentId VivaTomeLEDOnOffChanger = new ComponentId("MTBElnerioSD62LEDOnOffChanger");

        public static readonly ComponentId VivaTomeOnOffChanger = new ComponentId("MTBElnerioSD62OnOffChanger");

        public static readonly ComponentId VivaTomeShutter = new ComponentId("MTBElnerioSD62Shutter");

        public static readonly ComponentId Zoom = new ComponentId("MTBZoom");
    }
}
