namespace Com.Evletro.Common.Navigation.ViewModels
{
	/// <summary>
	/// Model of the GPS/realtime warning strip: the strip shows while any warning is on.
	/// </summary>
	public interface INavigationGpsViewModel
	{
		bool IsVisible { get; }
	}
}
