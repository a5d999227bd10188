namespace Purl.Net.Exeml.Color
{
	/// <summary>
	/// A representation of a spectrum: a function mapping a wavelength to a value.
	/// </summary>
	/// <param name="wavelength">The wavelength.</param>
	/// <returns>The value.</returns>
	public delegate double Spectrum(double wavelength);
}
