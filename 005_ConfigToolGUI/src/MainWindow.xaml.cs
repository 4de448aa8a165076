/*
 * Edits geofence area profiles on a map, manages the network and server profile tabs, and
 * previews, downloads or uploads device configuration from the general tab. Each area is stored as
 * an integer micro-degree center plus two half side lengths. ShowLoadedAreaProfilesOnMap turns
 * each area into a four-corner GMap marker, links it in _markerAreaRelation and fits the zoom.
 * MainMapMouseUp does the reverse, turning a drawn marker's bounding box into a new area. Deleting
 * a profile that is not predefined records its file name in _deletedProfiles. Preview and upload
 * build the same config dictionaries from the tab view models: preview turns them into device
 * messages for the log, while upload, after confirmation, hands them to
 * _backgroundWorkerDelayConfigsSender.
 */
#region

using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ConfigToolGUI.DialogWindows;
using ConfigToolGUI.ProfilesDescriptions;
using WelvoVia;
using WelvoVia.Centaur;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.DeviceConfig;
using Devices;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using Microsoft.Win32;
using SerialDeviceDetection;
using TrackingDevices.Velmefen.Configuration;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace ConfigToolGUI
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class WelvoViaMainWindow
    {
        #region logic

        /// <summary>
        /// Copies the three APN settings of the IP configuration read from the device into
        /// _localCopyApnConfigFromDevice.
        /// </summary>
        private void CreateLocalCopyApnConfigFromDevice()
        {
            _localCopyApnConfigFromDevice.APN = _currentIpConfigOnDevice.Configurations.Configs[ConfigID.comAPNIP];
            _localCopyApnConfigFromDevice.APNPassword = _currentIpConfigOnDevice.Configurations.Configs[ConfigID.comAPNPassword];
            _localCopyApnConfigFromDevice.APNUser = _currentIpConfigOnDevice.Configurations.Configs[ConfigID.comAPNUsername];
        }

        /// <summary>
        /// Fills the local IP copy from the device's configuration, parsing port and mode with
        /// ConfigStringToInt. The WelvoVia value comes from the basic configuration instead, so
        /// both _currentIpConfigOnDevice and _currentBasicConfigOnDevice must hold device data
        /// before this runs.
        /// </summary>
        private void CreateLocalCopyIpConfigFromDevice()
        {
            _localCopyIpcOnfigFromDevice.IPAddress = _currentIpConfigOnDevice.Configurations.Configs[ConfigID.comServerAdress];
            _localCopyIpcOnfigFromDevice.port = ConfigStringToInt(_currentIpConfigOnDevice.Configurations.Configs[ConfigID.comServerPort]);
            _localCopyIpcOnfigFromDevice.mode = ConfigStringToInt(_currentIpConfigOnDevice.Configurations.Configs[ConfigID.comIPMode]);
            _localCopyIpcOnfigFromDevice.WelvoVia = _currentBasicConfigOnDevice.Configurations.Configs[ConfigID.phoneWelvoVia];
            var timeout = ConfigStringToInt(_currentIpConfigOnDevice.Configurations.Configs[ConfigID.comTCPConnTimeout]);
            // The device value is a timeout in seconds, but the UI holds a list index: 10→0, 14→1,
            // 80→2, 300→3, and any other value keeps index 0.
            var timeoutIndex = 0;
            switch (timeout) // this because we don't have Default Number in HL so user selects smallest one which is 10secs.
            {
                case 10:
                {
                    timeoutIndex = 0;
                    break;
                }
                case 14:
                {
                    timeoutIndex = 1;
                    break;
                }
                case 80:
                {
                    timeoutIndex = 2;
                    break;
                }
                case 300:
                {
                    timeoutIndex = 3;
                    break;
                }
                default:
                {
                    break;
                }
            }
            _localCopyConfigFromDevice.TCPConnectionTimeout = timeoutIndex;
        }

        /// <summary>
        /// Shows the three timer fields in one label, e.g. TS = 30s MS = 60s NM = 120s.
        /// </summary>
        private void SetTimers()
        {
            labelGeneralTabTimers.Content = string.Format("TS = {0}s MS = {1}s NM = {2}s", _timerTs, _timerMs, _timerNm);
        }

        /// <summary>
        /// Applies the chosen tile access mode and reloads the map so tiles are fetched again under
        /// that mode.
        /// </summary>
        private void ComboBoxDataAccessModeDropDownClosed(object sender, EventArgs e)
        {
            MainMap.Manager.Mode = (AccessMode)comboBoxDataAccessMode.SelectedItem;
            MainMap.ReloadMap();
        }

        /// <summary>
        /// Rebuilds the map markers and the details grid from the area profile selected in the
        /// list. With nothing selected it does nothing.
        /// </summary>
        private void ShowLoadedAreaProfilesOnMap()
        {
            if (listBoxGeofencingTabAreaProfiles.SelectedItem != null)
            {
                _selectedArea = (SingleAreaProfile)listBoxGeofencingTabAreaProfiles.SelectedItem;
                // The details grid generates its columns from the properties of the area objects
                // it is bound to.
                dataGridGeofenceTabAreasDetails.AutoGenerateColumns = true;
                dataGridGeofenceTabAreasDetails.DataContext = _selectedArea.areas;

                // Predefined profiles cannot be deleted, so both delete buttons are disabled for
                // them.
                if (_selectedArea.isPredefined)
                {
                    buttonGeofenceTabDelete.IsEnabled = false;
                    buttonDeleteMapProfile.IsEnabled = false;
                }
                else
                {
                    buttonGeofenceTabDelete.IsEnabled = true;
                    buttonDeleteMapProfile.IsEnabled = true;
                }

                // Markers and _markerAreaRelation are cleared together so that, after the rebuild,
                // they describe the same set of areas.
                MainMap.Markers.Clear();
                _markerAreaRelation.Clear();

                foreach (var iterator in _selectedArea.areas)
                {
                    // Centers are integer micro-degrees. picotrackTools turns each half side
                    // length into an offset in the same units, with the longitude offset also
                    // depending on the center latitude, and dividing by 1,000,000 gives degrees.
                    // Whatever their names, all four points are corners: (+lat,+lng), (-lat,+lng),
                    // (+lat,-lng) and (-lat,-lng).
                    double CenterLat = (Convert.ToInt32(iterator.CenterLatitude) + picotrackTools.latMetersTouDeg(Convert.ToInt32(iterator.AHalfSideLength))) / 1000000.0;
                    double CenterLng = (Convert.ToInt32(iterator.CenterLongitude) + picotrackTools.lngMetersTouDeg(Convert.ToInt32(iterator.BHalfSideLength),Convert.ToInt32(iterator.CenterLatitude)))/1000000.0;

                    double TopLeftLat=(Convert.ToInt32(iterator.CenterLatitude) - picotrackTools.latMetersTouDeg(Convert.ToInt32(iterator.AHalfSideLength)))/1000000.0;
                    double TopLeftLng =(Convert.ToInt32(iterator.CenterLongitude) + picotrackTools.lngMetersTouDeg(Convert.ToInt32(iterator.BHalfSideLength),Convert.ToInt32(iterator.CenterLatitude)))/1000000.0;

                    double TopRightLat=(Convert.ToInt32(iterator.CenterLatitude) + picotrackTools.latMetersTouDeg(Convert.ToInt32(iterator.AHalfSideLength)))/1000000.0;
                    double TopRightLng = (Convert.ToInt32(iterator.CenterLongitude) - picotrackTools.lngMetersTouDeg(Convert.ToInt32(iterator.BHalfSideLength),Convert.ToInt32(iterator.CenterLatitude)))/1000000.0;

                    double BottomRightLat=(Convert.ToInt32(iterator.CenterLatitude) - picotrackTools.latMetersTouDeg(Convert.ToInt32(iterator.AHalfSideLength)))/1000000.0;
                    double BottomRightLng = (Convert.ToInt32(iterator.CenterLongitude) - picotrackTools.lngMetersTouDeg(Convert.ToInt32(iterator.BHalfSideLength),Convert.ToInt32(iterator.CenterLatitude)))/1000000.0;

                    // The marker's own position is one corner; the drawn shape comes from its
                    // Polygon points.
                    GMapMarker marker = new GMapMarker(new PointLatLng(TopRightLat, TopRightLng));
                    PointLatLng CenterPointLatLng = new PointLatLng(CenterLat, CenterLng);
                    PointLatLng activePointLatLng = new PointLatLng(TopLeftLat, TopLeftLng);
                    PointLatLng TopRightPointLatLng = new PointLatLng(TopRightLat, TopRightLng);
                    PointLatLng BottomRightPointLatLng = new PointLatLng(BottomRightLat, BottomRightLng);
                    marker.ZIndex = 55;
                    // Points are added as (+lat,-lng), (+lat,+lng), (-lat,+lng), (-lat,-lng),
                    // which walks around the rectangle's edge. RegeneratePolygonShape runs after
                    // they are all added so the shape uses them.
                    marker.Polygon.Add(TopRightPointLatLng);
                    marker.Polygon.Add(CenterPointLatLng);
                    marker.Polygon.Add(activePointLatLng);
                    marker.Polygon.Add(BottomRightPointLatLng);
                    marker.RegeneratePolygonShape(MainMap);

                    MainMap.Markers.Add(marker);
                    // Links each area to its marker so the two can be found from each other later.
                    _markerAreaRelation.Add(iterator, marker);
                }
                // Zoom is computed only after every marker is added, because GetMaxZoomForMarker
                // fits the view to all markers and also recenters the map.
                MainMap.Zoom = GetMaxZoomForMarker();
                MainMap.Focus();
                dataGridGeofenceTabAreasDetails.Items.Refresh();
                // Keeps the general tab's area profile combo box on the same profile as this list.
                comboBoxGeneralTabAreaProfile.SelectedItem = listBoxGeofencingTabAreaProfiles.SelectedItem;
            }
        }

        /// <summary>
        /// Returns the largest zoom at which the bounding box of all marker polygon points fits the
        /// map control plus 10 pixels, and moves the map to the box center as a side effect. With
        /// no markers it returns 5 and leaves the position unchanged.
        /// </summary>
        private int GetMaxZoomForMarker()
        {
            var minZoom = MainMap.MinZoom;

            if (MainMap.Markers.Count == 0)
            {
                return 5;
            }

            var latFromMarkers = MainMap.Markers[0].Polygon[0].Lat;
            var maxLat = latFromMarkers;
            var minLat = maxLat;
            var lngFromMarkers = MainMap.Markers[0].Polygon[0].Lng;
            var maxLng = lngFromMarkers;
            var minLng = maxLng;


            foreach (var marker in MainMap.Markers)
            {
                foreach (var polygonPoint in marker.Polygon)
                {
                    minLat = Math.Min(minLat, polygonPoint.Lat);
                    minLng = Math.Min(minLng, polygonPoint.Lng);
                    maxLat = Math.Max(maxLat, polygonPoint.Lat);
                    maxLng = Math.Max(maxLng, polygonPoint.Lng);
                }
            }

            var topLeft = new PointLatLng(maxLat, minLng);
            var rightButtom = new PointLatLng(minLat, maxLng);

            var center = new PointLatLng((maxLat + minLat)/2, (minLng + maxLng)/2);


            // Zoom steps up from MinZoom. Each level whose projected width and height still fit is
            // kept, and the first level that doesn't fit stops the loop. If even MinZoom is too
            // large, MinZoom is returned. Pixel Y grows southward, so the south-east point minus
            // the north-west point gives positive sizes.
            for (var zoom = minZoom; zoom <= MainMap.MaxZoom; zoom++)
            {
                var p1 = MainMap.MapProvider.Projection.FromLatLngToPixel(topLeft, zoom);
                var p2 = MainMap.MapProvider.Projection.FromLatLngToPixel(rightButtom, zoom);

                if (((p2.X - p1.X) <= (MainMap.Width + 10)) && ((p2.Y - p1.Y) <= (MainMap.Height + 10)))
                {
                    minZoom = zoom;
                }
                else
                {
                    break;
                }
            }
            MainMap.Position = center;
            return minZoom;
        }

        /// <summary>
        /// The load button and a double-click on the list both draw the selected profile the same
        /// way.
        /// </summary>
        private void ButtonGeofenceTabLoadAreaProfileClick(object sender, RoutedEventArgs e)
        {
            ShowLoadedAreaProfilesOnMap();
        }

        /// <summary>
        /// Shows or hides GMap's tile grid lines as the checkbox changes.
        /// </summary>
        private void CheckBoxShowGridChecked(object sender, RoutedEventArgs e)
        {
            MainMap.ShowTileGridLines = true;
        }

        private void CheckBoxShowGridUnchecked(object sender, RoutedEventArgs e)
        {
            MainMap.ShowTileGridLines = false;
        }

        private void ListBoxGeofencingTabAreaProfilesMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowLoadedAreaProfilesOnMap();
        }

        /// <summary>
        /// Deletes the selected area profile after confirmation when it is not predefined; for a
        /// predefined one it only shows a warning.
        /// </summary>
        private void ButtonGeofenceTabDeleteMapProfileClick(object sender, RoutedEventArgs e)
        {
            var chosenProfile = (SingleAreaProfile)listBoxGeofencingTabAreaProfiles.SelectedItem;
            var chosenProfileName = chosenProfile.profileName;

            if (!chosenProfile.isPredefined)
            {
                if (ConfirmDelete(chosenProfileName) == MessageBoxResult.Yes)
                {
                    // If the profile being deleted is the one currently drawn, the map, marker
                    // links and details grid are cleared and the list selection moves to the first
                    // entry before the removal.
                    var prevSelectedArea = _selectedArea;
                    _selectedArea = (SingleAreaProfile)listBoxGeofencingTabAreaProfiles.SelectedItem;
                    if (_selectedArea == prevSelectedArea)
                    {
                        MainMap.Markers.Clear();
                        _markerAreaRelation.Clear();
                        dataGridGeofenceTabAreasDetails.DataContext = null;
                        dataGridGeofenceTabAreasDetails.Items.Refresh();
                        listBoxGeofencingTabAreaProfiles.SelectedIndex = 0;
                    }
                    _allAreas.allProfiles.Remove(_selectedArea);

                    // Only profiles that have a file name are added to _deletedProfiles.
                    if (!string.IsNullOrEmpty(chosenProfile.FileName))
                    {
                        _deletedProfiles.Add(chosenProfile.FileName);
                    }

                    // Both controls that list the profiles are refreshed so neither keeps showing
                    // the removed entry.
                    listBoxGeofencingTabAreaProfiles.Items.Refresh();
                    comboBoxGeneralTabAreaProfile.Items.Refresh();
                }
            }
            else
            {
                WarningAgainstDeletingPredefined();
            }
        }

        /// <summary>
        /// Asks for a name in a modal dialog and, unless the dialog is cancelled, adds an area
        /// profile with only that name, selects it and draws it. For a profile with no areas,
        /// GetMaxZoomForMarker gives zoom 5.
        /// </summary>
        private void ButtonNewMapProfileClick(object sender, RoutedEventArgs e)
        {
            var newProfile = new NewProfileWindow(NewProfileWindow.TypeWindow.newProfileType)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            newProfile.ShowDialog();
            if (!newProfile.IsProcessingConfirmed) return;

            var newArea = new SingleAreaProfile { profileName = newProfile.ProfileName };
            _allAreas.allProfiles.Add(newArea);
            listBoxGeofencingTabAreaProfiles.Items.Refresh();
            comboBoxGeneralTabAreaProfile.Items.Refresh();

            listBoxGeofencingTabAreaProfiles.SelectedItem = newArea;
            ShowLoadedAreaProfilesOnMap();
        }

        /// <summary>
        /// Truncates the current zoom and adds one, e.g. 7.4 becomes 8.
        /// </summary>
        private void CzuZoomUpClick(object sender, RoutedEventArgs e)
        {
            MainMap.Zoom = (int)MainMap.Zoom + 1;
        }

        private void CzuZoomDownClick(object sender, RoutedEventArgs e)
        {
            // Adds 0.99 and truncates before subtracting one: 7.4 gives (int)8.39 - 1 = 7, while a
            // whole 7 gives (int)7.99 - 1 = 6.
            MainMap.Zoom = (int)(MainMap.Zoom + 0.99) - 1;
        }

        private void MainMap_OnMapTypeChanged(GMapProvider type)
        {
            // Keeps the zoom slider's range matching the new provider's zoom limits.
            sliderZoom.Minimum = MainMap.MinZoom;
            sliderZoom.Maximum = MainMap.MaxZoom;
        }

        /// <summary>
        /// Treats the last marker on the map as the one just drawn and turns its bounding box into
        /// an area of the selected profile. It needs a selected profile and at least one marker.
        /// </summary>
        private void MainMapMouseUp(object sender, MouseButtonEventArgs e)
        {
            if ((_selectedArea != null) && MainMap.Markers.Count > 0)
            {
                var newMarker = MainMap.Markers[MainMap.Markers.Count - 1];

                double minLat, maxLat, minLng, maxLng;
                var latObtained = newMarker.Polygon[0].Lat;
                minLat = maxLat = latObtained;
                maxLng = minLng = newMarker.Polygon[0].Lng;
                foreach (var point in newMarker.Polygon)
                {
                    minLat = Math.Min(minLat, point.Lat);
                    minLng = Math.Min(minLng, point.Lng);
                    maxLat = Math.Max(maxLat, point.Lat);
                    maxLng = Math.Max(maxLng, point.Lng);
                }


                // Coordinates are truncated to integer micro-degrees. Example: latitudes 48.1 and
                // 48.0 give 48100000 and 48000000, a center of 48050000 and a half span of 50000,
                // which picotrackTools converts to a half side length; the longitude half span is
                // converted at the center latitude.
                var tempMaxLat = (int)(maxLat * 1000000);
                var tempMaxLng = (int)(maxLng * 1000000);
                var tempMinLng = (int)(minLng * 1000000);
                var tempMinLat = (int)(minLat * 1000000);

                var tempCenterLat = (tempMaxLat + tempMinLat) / 2;
                var tempCenterLng = (tempMaxLng + tempMinLng) / 2;

                var tempDistLat = tempMaxLat - tempMinLat;
                var tempDistLng = tempMaxLng - tempMinLng;

                var areaID = getFirstFreeID(_selectedArea);
                // The constructor takes the longitude string before the latitude string. The area
                // is named after the profile followed by the new ID.
                var newArea = new AreaDescription(
                    _selectedArea.profileName + " " + areaID, areaID, Convert.ToString(tempCenterLng), Convert.ToString(tempCenterLat),
                    picotrackTools.latuDegToMeters(tempDistLat/2),picotrackTools.lnguDegtoMeters(tempDistLng/2,tempCenterLat));

                // The details dialog is shown only when no entry exists yet for the proposed area.
                if (!_markerAreaRelation.ContainsKey(newArea))
                {
                    var newAreaDetails = new NewAreaDetails(newArea, "New Area Details")
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Topmost = true
                    };
                    newAreaDetails.ShowDialog();

                    // On confirmation the dialog's edited area is stored and the map is redrawn,
                    // which rebuilds every marker and _markerAreaRelation from the profile's
                    // areas. On cancel the drawn marker is removed.
                    if (newAreaDetails.Proceed)
                    {
                        newArea = newAreaDetails.AreaDetails;
                        _markerAreaRelation.Add(newArea, newMarker);
                        _selectedArea.areas.Add(newArea);
                        ShowLoadedAreaProfilesOnMap();
                    }
                    else
                    {
                        MainMap.Markers.Remove(newMarker);
                    }
                }
                MainMap.Focus();
                dataGridGeofenceTabAreasDetails.Items.Refresh();
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null profile. Otherwise it checks each ID from 1 to
        /// Count and keeps the last one no area uses, or returns Count + 1 when all are taken.
        /// Example: IDs {1, 3} give Count 2; 1 is used and 2 is not, so the result is 2. IDs {1, 2}
        /// give 3.
        /// </summary>
        private int getFirstFreeID(SingleAreaProfile sAp)
        {
            if (sAp == null)
            {
                throw new ArgumentNullException("single area profile");
            }

            var ret_value = sAp.areas.Count + 1;
            for (var i = 1; i < (sAp.areas.Count + 1); i++)
            {
                var found = false;
                foreach (var some in sAp.areas.Where(some => some.ID == i))
                {
                    found = true;
                }
                if (!found)
                {
                    ret_value = i;
                }
            }
            return ret_value;
        }

        #endregion
        #region event handlers

        /// <summary>
        /// Deletes the current network profile after confirmation and records its file name if it
        /// has one. A predefined profile only triggers a warning.
        /// </summary>
        private void ButtonApnTabDeleteClick(object sender, RoutedEventArgs e)
        {
            var currentProfile = NetworkTabVM.CurrentProfile;
            if (!currentProfile.isPredefined)
            {
                if (ConfirmDelete(currentProfile.profileName) == MessageBoxResult.Yes)
                {
                    if (!string.IsNullOrEmpty(currentProfile.FileName))
                    {
                        _deletedProfiles.Add(currentProfile.FileName);
                    }
                    // After removal the current selection moves to the first remaining profile so
                    // the view model never points at a removed item.
                    NetworkTabVM.ApnProfiles.Remove(currentProfile);
                    NetworkTabVM.CurrentProfile = NetworkTabVM.ApnProfiles.FirstOrDefault();
                }
            }
            else
            {
                WarningAgainstDeletingPredefined();
            }
        }

        private void ButtonIpTabSaveClick(object sender, RoutedEventArgs e)
        {
            // Flips Editable on the current server profile, so one click turns editing on and the
            // next turns it off.
            ServerTabVM.CurrentProfile.Editable = !ServerTabVM.CurrentProfile.Editable; 
        }

        /// <summary>
        /// Deletes the current server profile after confirmation and records its file name if it
        /// has one. A predefined profile only triggers a warning.
        /// </summary>
        private void ButtonIpTabDeleteClick(object sender, RoutedEventArgs e)
        {
            var currentProfile = ServerTabVM.CurrentProfile;
            if (!currentProfile.isPredefined)
            {
                if (ConfirmDelete(currentProfile.profileName) == MessageBoxResult.Yes)
                {
                    // Same order as the network tab: remove first, then change the selection.
                    if (!string.IsNullOrEmpty(currentProfile.FileName))
                    {
                        _deletedProfiles.Add(currentProfile.FileName);
                    }
                    ServerTabVM.IpProfiles.Remove(currentProfile);
                    ServerTabVM.CurrentProfile = ServerTabVM.IpProfiles.FirstOrDefault();
                }
            }
            else
            {
                WarningAgainstDeletingPredefined();
            }
        }

        /// <summary>
        /// Creates a server profile. When profiles exist, Yes copies the current one under the name
        /// "Based on &lt;name&gt;", No fills default values, and Cancel adds nothing.
        /// </summary>
        private void ButtonIpTabNewClick(object sender, RoutedEventArgs e)
        {
            IPDescription newProfile = new IPDescription();
            var confirmationResult = MessageBoxResult.Cancel;
            if (ServerTabVM.IpProfiles.Count > 0)
            {
                var currentProfile = ServerTabVM.CurrentProfile;
                confirmationResult = ConfirmCreateBasedOnProfile(currentProfile.profileName);
                switch (confirmationResult)
                {
                    case MessageBoxResult.Yes:
                    {
                        newProfile = currentProfile.GetCopy();
                        newProfile.profileName = "Based on " + currentProfile.profileName;
                        break;
                    }
                    case MessageBoxResult.No:
                    {
                        FillIpProfileWithDefaultData(newProfile);
                        break;
                    }
                }
            }
            else
            {
                FillIpProfileWithDefaultData(newProfile);
            }

            // With no profiles no question is asked, so confirmationResult stays Cancel; the Count
            // check then lets the default profile through.
            if ((confirmationResult == MessageBoxResult.Cancel) && (ServerTabVM.IpProfiles.Count != 0))
            {
                return;
            }
            ServerTabVM.IpProfiles.Add(newProfile);
            ServerTabVM.CurrentProfile = newProfile;
        }

        /// <summary>
        /// Used both when no server profile exists and when the user declines to copy the current
        /// one.
        /// </summary>
        private static void FillIpProfileWithDefaultData(IPDescription newProfile)
        {
            newProfile.profileName = "New profile";
            newProfile.IPAddress = "newaddress.com";
            newProfile.port = 1234;
            newProfile.WelvoVia = "+49";
        }

        /// <summary>
        /// Wraps a config dictionary in a request for the single device, with Serial added to its
        /// allowed bearers. Callers read AllowedBearers[0] to choose the transport passed to
        /// GetDeviceMessages.
        /// </summary>
        private static ConfigRequest GetConfigRequest(Dictionary<ConfigID, string> list)
        {
            var testConfig = new ConfigRequest
            {
                DeviceID = SingleDeviceManager.IDOfSingleDevice
            };
            testConfig.AllowedBearers.Add(TransportMedium.Serial);
            testConfig.ConfigList = list;
            return testConfig;
        }

        /// <summary>
        /// Logs the device messages an upload of the current profiles would produce, without
        /// sending them. Messages are collected in the order basic, IP, AED, Xpert, then one group
        /// per area.
        /// </summary>
        private void ButtonGeneralTabPreviewClick(object sender, RoutedEventArgs e)
        {
            var selectedAreaProfile = (SingleAreaProfile)comboBoxGeneralTabAreaProfile.SelectedItem;
            var ipProfile = ServerTabVM.CurrentProfile;
            var apnProfile = NetworkTabVM.CurrentProfile;
            var deviceProfile = CommonTabVM.CurrentProfile;
            AddLogThreadSafe("\r\n____MESSAGES PREVIEW____", LoggingOptionsFlags.PutEnterOnTheEnd);

            var basicList = CreateListOfBasicConfigs(deviceProfile, ipProfile);
            var ipList = CreateListOfIpConfigs(ipProfile, apnProfile, deviceProfile);
            // Areas are included only when the area option is on; otherwise an empty list skips
            // the area loop below.
            var areasList = GeneralTabVM.UseAreaConfig ? createListOfAreasConfigs(selectedAreaProfile.areas) : new List<Dictionary<ConfigID, string>>();

            var testConfig = GetConfigRequest(basicList);
            var listOfDeviceMessages = _configCommunicator.GetDeviceMessages(testConfig.ConfigList, testConfig.AllowedBearers[0]);
            testConfig = GetConfigRequest(ipList);
            listOfDeviceMessages.AddRange(_configCommunicator.GetDeviceMessages(testConfig.ConfigList, testConfig.AllowedBearers[0]));

            // CreateListOfAedConfigs returns an empty dictionary when the AED option is off, and
            // that dictionary is still passed to GetDeviceMessages.
            var aedList = CreateListOfAedConfigs(GeneralTabVM.CurrentAedProfile);
            listOfDeviceMessages.AddRange(_configCommunicator.GetDeviceMessages(GetConfigRequest(aedList).ConfigList, testConfig.AllowedBearers[0]));

            if (GeneralTabVM.UseXpertConfig)
            {
                var xpertSettings = new ConfigRequest
                {
                    DeviceID = SingleDeviceManager.IDOfSingleDevice
                };
                xpertSettings.AllowedBearers.Add(TransportMedium.Serial);

                // This call comes before the loops that read _CurrentProcesedXpertCiDs.
                GetCiDsSupportedByProfile((SingleXpertProfile)comboBoxGeneralTabXpertSettings.SelectedItem);

                // IDs outside 201353473..201353600 go into one request. IDs inside that range are
                // grouped ten at a time, and the final call takes the remainder. Example: 23
                // in-range IDs give groups of 10, 10 and 3; exactly 20 leave an empty list for the
                // last call.
                foreach (CustomProperty property in _CurrentProcesedXpertCiDs)
                {
                    if (property.Cid < 201353473 || property.Cid > 201353600)
                    {
                        xpertSettings.ConfigList.Add((ConfigID)property.Cid, (string)property.Value);
                    }
                }
                listOfDeviceMessages.AddRange(_configCommunicator.GetDeviceMessages(xpertSettings.ConfigList, xpertSettings.AllowedBearers[0]));
                xpertSettings.ConfigList.Clear();
                int counter = 0;
                foreach (CustomProperty property in _CurrentProcesedXpertCiDs)
                {
                    if (property.Cid >= 201353473 && property.Cid <= 201353600)
                    {
                        xpertSettings.ConfigList.Add((ConfigID)property.Cid, (string)property.Value);
                        counter++;
                        if (counter == 10)
                        {
                            listOfDeviceMessages.AddRange(_configCommunicator.GetDeviceMessages(xpertSettings.ConfigList, xpertSettings.AllowedBearers[0]));
                            xpertSettings.ConfigList.Clear();
                            counter = 0;
                        }
                    }
                }
                listOfDeviceMessages.AddRange(_configCommunicator.GetDeviceMessages(xpertSettings.ConfigList, xpertSettings.AllowedBearers[0]));
            }


            foreach (var area in areasList)
            {
                testConfig = GetConfigRequest(area);
                listOfDeviceMessages.AddRange(_configCommunicator.GetDeviceMessages(testConfig.ConfigList, testConfig.AllowedBearers[0]));
            }

            // Each collected message is logged on its own after the preview header.
            foreach (var deviceMessage in listOfDeviceMessages)
            {
                AddLogThreadSafe(deviceMessage.GetMessage(), LoggingOptionsFlags.None);
            }
            AddLogThreadSafe("____END OF PREVIEW____\r\n", LoggingOptionsFlags.PutEnterOnTheEnd);
        }

        private void ButtonGeneralTabDownloadClick(object sender, RoutedEventArgs e)
        {
            // Tells the communication state machine the request is manual before starting the
            // download from the device.
            _communicationStateMachine.MoveNext(CommunicationCommand.RequestManualy);
            StartDownloadingConfigFromDevice();
        }

        private void ButtonGeneralTabUploadClick(object sender, RoutedEventArgs e)
        {
            // Moves the state machine to sending and builds a confirmation that lists each enabled
            // profile. On Yes it starts the background sender; on No it moves the state machine
            // back with Connect.
            _communicationStateMachine.MoveNext(CommunicationCommand.Send);
            var confirmationMessageBuilder = new StringBuilder();
            confirmationMessageBuilder.Append("You are going to send following configurations. " +
                                              "It will overwrite data set on device. \r\n\r\n");
            if (GeneralTabVM.UseCommonConfig)
            {
                confirmationMessageBuilder.Append(string.Format("Device Profile: {0}\r\n", CommonTabVM.CurrentProfile));
            }
            if (GeneralTabVM.UseIpConfig)
            {
                confirmationMessageBuilder.Append(string.Format("IP Profile: {0} \r\n", ServerTabVM.CurrentProfile));
            }
            if (GeneralTabVM.UseApnConfig)
            {
                confirmationMessageBuilder.Append(string.Format("Network Profile: {0}\r\n", GeneralTabVM.CurrentApnProfile));
            }
            if (GeneralTabVM.UseAreaConfig)
            {
                confirmationMessageBuilder.Append(string.Format("Area Profile: {0}\r\n", comboBoxGeneralTabAreaProfile.SelectedItem));
            }
            if (GeneralTabVM.UseXpertConfig)
            {
                confirmationMessageBuilder.Append(string.Format("XPert Profile: {0}\r\n", comboBoxGeneralTabXpertSettings.SelectedItem));
            }
            confirmationMessageBuilder.Append("\r\nAre you sure?");
            var confirmationMessage = MessageBox.Show(this, confirmationMessageBuilder.ToString(), "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (confirmationMessage == MessageBoxResult.Yes)
            {
                // The sending flag is set and the not-set item list is replaced before the config
                // lists are built.
                _sendingConfigToDevice = true;
                ResetIncorrectConfigurationItems();
                // When areas are off, an empty area profile is passed so the worker always
                // receives a profile object with an area list.
                var areaProfile = GeneralTabVM.UseAreaConfig ? ((SingleAreaProfile)comboBoxGeneralTabAreaProfile.SelectedItem) 
                                                             : new SingleAreaProfile{areas = new List<AreaDescription>()};
                var basicList = CreateListOfBasicConfigs(CommonTabVM.CurrentProfile, ServerTabVM.CurrentProfile);
                var ipList = CreateListOfIpConfigs(ServerTabVM.CurrentProfile, GeneralTabVM.CurrentApnProfile, CommonTabVM.CurrentProfile);

                // The worker receives these four values as one list in this order: area profile,
                // Xpert flag, basic list, IP list. It has to unpack them in the same order.
                var informationBeforConfigSend = new List<object>
                                                    {
                                                    areaProfile, GeneralTabVM.UseXpertConfig, basicList, ipList
                                                    };
                // Runs on the UI thread, where the Xpert combo box can be read, before the worker
                // starts.
                GetCiDsSupportedByProfile((SingleXpertProfile)comboBoxGeneralTabXpertSettings.SelectedItem);
                _backgroundWorkerDelayConfigsSender.RunWorkerAsync(informationBeforConfigSend);
            }
            else
            {
                _communicationStateMachine.MoveNext(CommunicationCommand.Connect);
            }
        }

        /// <summary>
        /// Builds the AED entries only when the AED option is on, otherwise returns an empty
        /// dictionary. The software-variant entry is "3" when the feature is used and "0"
        /// otherwise, followed by the AED number of the current protocol in slots 1 to 3.
        /// </summary>
        private Dictionary<ConfigID, string> CreateListOfAedConfigs(AedProfile currentAedProfile)
        {
            var returnedValue = new Dictionary<ConfigID, string>();
            if (GeneralTabVM.UseAedConfig)
            {
                var useAed = (currentAedProfile.UseAedFeature) ? "3" : "0";
                returnedValue.Add(ConfigID.AEDCustConfigSWVariants, useAed);
                returnedValue.Add(ConfigID.AEDCustConfigAddEvntData1, currentAedProfile.SlotsAvailableProtocols[(int)Slots.Slot1].CurrentProtocol.AedNumber.ToString());
                returnedValue.Add(ConfigID.AEDCustConfigAddEvntData2, currentAedProfile.SlotsAvailableProtocols[(int)Slots.Slot2].CurrentProtocol.AedNumber.ToString());
                returnedValue.Add(ConfigID.AEDCustConfigAddEvntData3, currentAedProfile.SlotsAvailableProtocols[(int)Slots.Slot3].CurrentProtocol.AedNumber.ToString());
            }
            return returnedValue;
        }

        /// <summary>
        /// Replaces _notSet with a new empty list rather than clearing the old one, so any code
        /// still holding the old list keeps its contents.
        /// </summary>
        private void ResetIncorrectConfigurationItems()
        {
            _notSet = new List<ConfigurationItem>();
           
        }
        #endregion
    }
}
