/*
 * Wraps an image's bytes with two values taken from the HTTP content headers: the capture time
 * from an "Image-Time" header, converted to UTC, and the media type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;

namespace CCVMSVxSDKIntegration
{
    public class ImageByteArray
    {
        public ImageByteArray(byte[] bytes, HttpContentHeaders headers)
        {
            Bytes = bytes;
            // With null headers, ImageTime stays DateTime.MinValue and ContentType stays null.
            if (headers == null) return;

            if (headers.Contains("Image-Time"))
            {
                // Any exception while reading the header is swallowed, so a bad header only leaves
                // ImageTime unset.
                try
                {
                    IEnumerable<string> imageTime = headers.GetValues("Image-Time");
                    if (imageTime != null)
                    {
                        string imageTimeString = imageTime.FirstOrDefault();
                        DateTime dateTime;
                        if (!string.IsNullOrWhiteSpace(imageTimeString) && DateTime.TryParse(imageTimeString, out dateTime))
                        {
                            // A parsed time with no zone is treated as local before conversion, so
                            // in a UTC+2 zone "10:00" becomes 08:00 UTC.
                            ImageTime = dateTime.ToUniversalTime();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            if (headers.ContentType != null)
                ContentType = headers.ContentType.MediaType;
        }

        public byte[] Bytes { get; set; }

        public DateTime ImageTime { get; set; }

        public string ContentType { get; set; }
    }
}
