/*
 * Provides static helpers for GMap.NET controls. Both load methods set left-drag panning, the
 * OpenStreetMap provider, the same start position and a zoom range of 1 to 24 starting at 9.
 * setPreviewMapCoordinates replaces one coordinate of a map.
 */
using System;
using System.Windows.Input;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;

namespace ConfigToolGUI
{
    public class MapOperations
    {
        /// <summary>
        /// Only static members exist, and the private constructor prevents instances.
        /// </summary>
        private MapOperations()
        { }

        /// <summary>
        /// Sets zoom 15 and replaces either the longitude or the latitude, keeping the other
        /// coordinate. The text is parsed as an integer and divided by 1,000,000, so "11586828"
        /// becomes 11.586828. Non-numeric text makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        public static void setPreviewMapCoordinates(GMapControl map, bool isLongitude, string p_2)
        {
            map.Zoom = 15;
            if (isLongitude)
            {
                map.Position = new GMap.NET.PointLatLng(map.Position.Lat, ((Convert.ToInt32(p_2)) / 1000000.0));
            }
            else
            {
                map.Position = new GMap.NET.PointLatLng(((Convert.ToInt32(p_2)) / 1000000.0), map.Position.Lng);
            }
        }

        public static void loadPreviewMapSettings(GMapControl previewMap)
        {
            previewMap.DragButton = MouseButton.Left;
            previewMap.MapProvider = GMapProviders.OpenStreetMap;
            previewMap.Position = new GMap.NET.PointLatLng(48.0331916193067, 11.5868289470673);

            previewMap.MinZoom = 1;
            previewMap.MaxZoom = 24;
            previewMap.Zoom = 9;
        }

        public static void loadMainMapSettings(GMapControl MainMap)
        {
            MainMap.DragButton = MouseButton.Left;
            MainMap.MapProvider = GMapProviders.OpenStreetMap;
            MainMap.Position = new GMap.NET.PointLatLng(48.0331916193067, 11.5868289470673);

            MainMap.MinZoom = 1;
            MainMap.MaxZoom = 24;
            MainMap.Zoom = 9;
        }
    }
}
