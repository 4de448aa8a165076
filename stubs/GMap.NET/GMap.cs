// Stand-in for GMap.NET.WindowsPresentation (no registry serves it): only the members the
// configuration tool calls. A WPF control that keeps its markers, position and zoom and draws the
// marker polygons in Web Mercator pixels around its centre; it loads no map tiles.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GMap.NET.MapProviders;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng) : this()
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public enum AccessMode
    {
        ServerOnly,
        ServerAndCache,
        CacheOnly
    }

    /// <summary>Tile manager; only its access mode is kept.</summary>
    public class GMaps
    {
        public static readonly GMaps Instance = new GMaps();
        public AccessMode Mode { get; set; }
    }
}

namespace GMap.NET.MapProviders
{
    /// <summary>Web Mercator projection with 256-pixel tiles.</summary>
    public class PureProjection
    {
        private const int TileSize = 256;

        public Point FromLatLngToPixel(PointLatLng p, int zoom)
        {
            double lat = Math.Max(-85.05112878, Math.Min(85.05112878, p.Lat));
            double x = (p.Lng + 180) / 360;
            double sinLat = Math.Sin(lat * Math.PI / 180);
            double y = 0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI);
            double size = (double)TileSize * (1L << zoom);
            return new Point(x * size, y * size);
        }

        public PointLatLng FromPixelToLatLng(double px, double py, int zoom)
        {
            double size = (double)TileSize * (1L << zoom);
            double x = px / size - 0.5;
            double y = 0.5 - py / size;
            return new PointLatLng(90 - 360 * Math.Atan(Math.Exp(-y * 2 * Math.PI)) / Math.PI, 360 * x);
        }
    }

    public class GMapProvider
    {
        public GMapProvider()
        {
            Projection = new PureProjection();
        }

        public PureProjection Projection { get; private set; }
    }

    public static class GMapProviders
    {
        public static readonly GMapProvider OpenStreetMap = new GMapProvider();
    }
}

namespace GMap.NET.WindowsPresentation
{
    public delegate void MapTypeChanged(GMapProvider type);

    public class GMapMarker
    {
        public GMapMarker(PointLatLng position)
        {
            Position = position;
            Polygon = new List<PointLatLng>();
        }

        public PointLatLng Position { get; set; }
        public int ZIndex { get; set; }
        public List<PointLatLng> Polygon { get; private set; }

        public void RegeneratePolygonShape(GMapControl map)
        {
            map.InvalidateVisual();
        }
    }

    public class GMapControl : Control
    {
        private GMapProvider _mapProvider = GMapProviders.OpenStreetMap;
        private PointLatLng _position;
        private double _zoom;

        public GMapControl()
        {
            Markers = new ObservableCollection<GMapMarker>();
            Markers.CollectionChanged += (s, e) => InvalidateVisual();
            MinZoom = 1;
            MaxZoom = 24;
            Background = Brushes.WhiteSmoke;
        }

        public event MapTypeChanged OnMapTypeChanged;

        public ObservableCollection<GMapMarker> Markers { get; private set; }
        public GMaps Manager { get { return GMaps.Instance; } }
        public int MinZoom { get; set; }
        public int MaxZoom { get; set; }
        /// <summary>
        /// These two values are kept but never read in this stub, so neither grid lines nor a
        /// chosen drag button has any effect, unlike GMap.NET, where they draw the tile grid and
        /// pick the mouse button that pans the map.
        /// </summary>
        public bool ShowTileGridLines { get; set; }
        public MouseButton DragButton { get; set; }

        public GMapProvider MapProvider
        {
            get { return _mapProvider; }
            set
            {
                _mapProvider = value;
                var handler = OnMapTypeChanged;
                if (handler != null) handler(value);
                InvalidateVisual();
            }
        }

        public PointLatLng Position
        {
            get { return _position; }
            set
            {
                _position = value;
                InvalidateVisual();
            }
        }

        public double Zoom
        {
            get { return _zoom; }
            set
            {
                _zoom = Math.Max(MinZoom, Math.Min(MaxZoom, value));
                InvalidateVisual();
            }
        }

        /// <summary>
        /// This only redraws; GMap.NET's ReloadMap reloads the map tiles for the view.
        /// </summary>
        public void ReloadMap()
        {
            InvalidateVisual();
        }

        /// <summary>Geographic point under a position in the control.</summary>
        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            var center = MapProvider.Projection.FromLatLngToPixel(Position, (int)Zoom);
            return MapProvider.Projection.FromPixelToLatLng(center.X + x - ActualWidth / 2, center.Y + y - ActualHeight / 2, (int)Zoom);
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));
            var center = MapProvider.Projection.FromLatLngToPixel(Position, (int)Zoom);
            var pen = new Pen(Brushes.Blue, 2);
            foreach (var marker in Markers)
            {
                for (int i = 0; i < marker.Polygon.Count; i++)
                {
                    var a = MapProvider.Projection.FromLatLngToPixel(marker.Polygon[i], (int)Zoom);
                    var b = MapProvider.Projection.FromLatLngToPixel(marker.Polygon[(i + 1) % marker.Polygon.Count], (int)Zoom);
                    dc.DrawLine(pen,
                        new Point(a.X - center.X + ActualWidth / 2, a.Y - center.Y + ActualHeight / 2),
                        new Point(b.X - center.X + ActualWidth / 2, b.Y - center.Y + ActualHeight / 2));
                }
            }
        }
    }
}
