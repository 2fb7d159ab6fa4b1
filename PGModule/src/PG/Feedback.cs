using ExtensionAPI;

namespace SoldeRia.PG
{
	/// <summary>
	/// Asynchronous form of ExtensionAPI.CallFeedBack; CallFilter.FeedbackSent ends its calls.
	/// </summary>
	public delegate void Feedback(object sender, FeedbackArgs e);
}
