namespace GoogleMobileAds.Api
{
    // This object is used to specify a request's gender. Setting this value is optional, and will only
    // be used as information on the parsed request URL.
    public enum Gender { Unknown, Male, Female };
}
