/**
 * Modela la informacion que pasan los screen para saber cuando
 * cambiar elementos y demas.
 **/

public class AbstractScreenModel {

}

public class ScreenModel
{
	public enum ScreenEventType
	{
		STATIC,
		REDIRECT
	}

	public int type;
	public AbstractScreenModel abstractModel;
	/// <summary>
	/// Defaults to REDIRECT. origin and target start out empty, never null.
	/// </summary>
	public ScreenEventType screenEventType = ScreenEventType.REDIRECT;

	public string origin = string.Empty;
	public string target = string.Empty;
}
