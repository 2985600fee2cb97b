/// <summary>
/// End user licence agreement popup: a page popup like the privacy policy, with its own PageUpdater and page.
/// </summary>
public class EULAPopup : PrivacyPopup
{
}
