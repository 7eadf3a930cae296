/*
 * Exposes the ImageURL attribute as a property; a missing entry reads as null, and ToXML leaves
 * out null values.
 */
using System;

namespace ProspectDirector.Core.Canvas.Common
{
    public class ImageButtonElement : Element
    {
        public String ImageURL
        {
            get
            {
                String url;
                Attributes.TryGetValue("ImageURL", out url);
                return url;
            }
            set { Attributes["ImageURL"] = value; }
        }
    }
}
