namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// The steps of drawing a chart that are timed (the ids of their timing sections).
    /// </summary>
    internal enum TimingLabel
    {
        DrawMarkers,
        DrawTimeLine,
        Render_CalculatePointsAndRectangles_Phase_1,
        Render_CalculatePointsAndRectangles_Phase_2,
        Render_DrawAxes_X,
        Render_DrawAxes_Y_Left,
        Render_DrawAxes_Y_Right,
        Render_DrawFrame,
        Render_DrawLine,
        Render_InitAxesValues,
        Render_InitPlotSettings,
        Render_ProcessChartableDataCore,
        Render_RenderCore,
        Render_UpdateAxesTicks,
        Render_UpdateChartImage,
    }
}
