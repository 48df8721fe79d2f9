namespace Draravo.Helpers.Models
{
	/// <summary>
	/// Ett objekt som sparas som en egen fil av FilobjektHelpers, i mappen som FilensFysiskaSökväg anger.
	/// </summary>
	public interface IFilobjekt
	{
		string FilensFysiskaSökväg { get; set; }
	}
}
