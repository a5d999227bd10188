/*
 * Builds the list of calibration methods offered for a sample holder, worded for chambers when the
 * parent wizard's template uses rectangle shapes and for wells otherwise. The reference-point
 * method is the same in both cases, and the list is filled once in the constructor and exposed
 * without change.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
	using System;
	using Zenlelio.Micro;
	using Zenlelio.Micro.Acquisition;
	using Zenlelio.Micro.Acquisition.Wizards;
	using Zenlelio.Micro.Application.Wizards;

	public class MultiShapeCalibrationMethodWizardStep : WizardStepBase
	{
		private MetadataListItemCollection multiShapeCalibrationMethods;

		/// <summary>
		/// The parent must be a SampleHolderCalibrationWizard; any other parent makes the cast
		/// yield null, and reading IsRectangleShapesTemplate then throws.
		/// </summary>
		public MultiShapeCalibrationMethodWizardStep(WizardBase parentWizard, Type control, string title)
			: base(parentWizard, control, title)
		{
			this.multiShapeCalibrationMethods = new MetadataListItemCollection();

			MetadataListItem searchShapeEdges;
			MetadataListItem searchShapeCenter;
			MetadataListItem searchSingleShapeEdges;

			if ((this.ParentWizard as SampleHolderCalibrationWizard).IsRectangleShapesTemplate)
			{
				// Each item pairs a calibration method value with fallback display text and a
				// localization key.
				searchShapeEdges = new MetadataListItem(TemplateCalibrationMethod.SearchShapeEdges, "Search Chamber Edges (7 Points)", "MultiShapeCalibrationMethodWizardStep_MethodSearchShapeEdgesForChambers");
				searchShapeCenter = new MetadataListItem(TemplateCalibrationMethod.SearchShapeCenterPoints, "Search Chamber Center Points (3 Points)", "MultiShapeCalibrationMethodWizardStep_MethodSearchShapeCenterPointsForChambers");
				searchSingleShapeEdges = new MetadataListItem(TemplateCalibrationMethod.SearchSingleShapeEdges, "Search Edges of one Single Chamber (4 Points)", "MultiShapeCalibrationMethodWizardStep_MethodSearchSingleShapeEdgesForChambers");
			}
			else
			{
				searchShapeEdges = new MetadataListItem(TemplateCalibrationMethod.SearchShapeEdges, "Search Well Edges (7 Points)", "MultiShapeCalibrationMethodWizardStep_MethodSearchShapeEdgesForWells");
				searchShapeCenter = new MetadataListItem(TemplateCalibrationMethod.SearchShapeCenterPoints, "Search Well Center Points (3 Points)", "MultiShapeCalibrationMethodWizardStep_MethodSearchShapeCenterPointsForWells");
				searchSingleShapeEdges = new MetadataListItem(TemplateCalibrationMethod.SearchSingleShapeEdges, "Search Edges of one Single Well (4 Points)", "MultiShapeCalibrationMethodWizardStep_MethodSearchSingleShapeEdgesForWells");
			}

			MetadataListItem searchReferencePoint = new MetadataListItem(TemplateCalibrationMethod.SearchReferencePoint, "Search Reference Point (1 Point)", "MultiShapeCalibrationMethodWizardStep_MethodSearchReferencePoint");

			// The order of adding sets the list order: shape edges, centre points, single shape,
			// then reference point.
			this.multiShapeCalibrationMethods.Add(searchShapeEdges);
			this.multiShapeCalibrationMethods.Add(searchShapeCenter);
			this.multiShapeCalibrationMethods.Add(searchSingleShapeEdges);
			this.multiShapeCalibrationMethods.Add(searchReferencePoint);
		}

		/// <summary>
		/// Returns the same collection built in the constructor on every call.
		/// </summary>
		public MetadataListItemCollection MultiShapeCalibrationMethods
		{
			get
			{
				return this.multiShapeCalibrationMethods;
			}
		}
	}
}
