/*
 * Declares request and response shapes: an empty PublicDTO, a PublicRequest carrying a Unique
 * string, and PublicInfoDTO, whose nullable social follower counts each have a read-only short
 * string form built by Format.NumberToK.
 */
namespace TELVILIO.Manager
{
    public class PublicDTO
    {
    }
    public class PublicRequest
    {
        public string Unique { get; set; }
    }

    public class PublicInfoDTO
    {
        public int? SubscriberYoutube { get; set; }
        public string SubscriberYoutubeString
        {
            // The string is computed on every read; an unset count yields null rather than the
            // empty string NumberToK would give, and 12,500 yields "12.5k".
            get 
            {
                if (!SubscriberYoutube.HasValue)
                {
                    return null;
                }
                return Format.NumberToK(SubscriberYoutube); 
            }
        }

        public int? FollowerTwitter { get; set; }
        public string FollowerTwitterString
        {
            get
            {
                if (!FollowerTwitter.HasValue)
                {
                    return null;
                }
                return Format.NumberToK(FollowerTwitter);
            }
        }

        public int? FollowerInstagram { get; set; }
        public string FollowerInstagramString
        {
            get
            {
                if (!FollowerInstagram.HasValue)
                {
                    return null;
                }
                return Format.NumberToK(FollowerInstagram);
            }
        }

        public int? FollowerTiktok { get; set; }
        public string FollowerTiktokString
        {
            get
            {
                if (!FollowerTiktok.HasValue)
                {
                    return null;
                }
                return Format.NumberToK(FollowerTiktok);
            }
        }

        public int? CsNumber1 { get; set; }
        public int? CsNumber2 { get; set; }
    }
}
