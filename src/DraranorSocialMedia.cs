/*
 * Opens a fixed web page through Application.OpenURL. Open picks the page for a Network value, and
 * PrivacyPage opens the privacy page.
 */
using UnityEngine;

public class DraranorSocialMedia
{
	public enum Network
	{ 
	    Facebook,
		Twitter,
		Instagram
	};

    public static bool Open(Network network)
    {
        string url = string.Empty;
        switch (network)
        {
            case Network.Facebook:
                url = "http://www.facebook.com/ExampleStudio";
                break;
            case Network.Twitter:
                url = "http://twitter.com/ExampleStudio";
                break;
            case Network.Instagram:
                url = "http://www.instagram.com/ExampleStudio";
                break;
        }

        // This is reached only for a Network value that no case matches, such as a cast integer.
        // No page opens and false is returned.
        if (string.IsNullOrEmpty(url)) return false;

        Application.OpenURL(url)  ;
        return true;
    }

    public static bool PrivacyPage()
    {
        Application.OpenURL("http://examplestudio.example/page/privacy"  );
        return true;
    }
}
