/// <summary>
/// Gives the handler signature for reporting that a named property on a sender changed.
/// </summary>
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
