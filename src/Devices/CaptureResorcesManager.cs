/*
 * Keeps a DirectX.Capture Filters enumeration of video and audio capture devices and compressors,
 * along with the currently chosen video and audio device, stored as a name and a moniker string.
 * Construction runs Init, which builds the Filters object and a USBDeviceListener; the listener's
 * added and removed notifications are re-raised as DeviceAddedEvent and DeviceRemovedEvent.
 * Refresh runs Init again. The selection methods take an index or a moniker and store that
 * device's name and moniker, and the getters resolve the stored moniker back to a Filter, falling
 * back to the first device when nothing has been chosen. Selection and lookup first check the
 * IsXxxSourcesAvailable properties, and the methods that touch the collections then lock on
 * filters. The instance registers with SettingsManager when created and unregisters when disposed.
 */
using System;
using System.Collections.Generic;
using DirectX.Capture;
using Torrimex.Toolkit.DisposableBase;
using Torrimex.Toolkit.SettingsPanel;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.Applications.USBCamera
{
    public class CaptureResorcesManager : DisposableBase
    {
        #region Private Members

        private string _CurrentVideoFilterName = string.Empty;
        private string _CurrentAudioFilterName = string.Empty;
        /// <summary>
        /// Moniker strings identify the selected devices. An empty value means no explicit choice,
        /// which GetCurrentVideo and GetCurrentAudio treat as the first device in the collection.
        /// </summary>
        private string _CurrentVideoFilterMonikerName = string.Empty;
        private string _CurrentAudioFilterMonikerName = string.Empty;

        /// <summary>
        /// Enumeration of capture devices and compressors. It is null when its construction threw,
        /// and every availability and list property checks for that before use.
        /// </summary>
        [Disposable]
        private Filters filters;

        /// <summary>
        /// Source of USB add and remove notifications. It is built only while null, so one listener
        /// is kept across Refresh calls.
        /// </summary>
        [Disposable]
        private USBDeviceListener _USBResources;

        #endregion

        #region Init

        /// <summary>
        /// Builds a new Filters enumeration in place of the previous one. On failure the field is
        /// set to null, so every Is...Available property reports false, and the exception is
        /// published instead of rethrown.
        /// </summary>
        public void InitFilters()
        {
            try
            {
                filters = new Filters();
            }
            catch (Exception ex)
            {
                filters = null;
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Creates the listener and subscribes to both of its events only on the first successful
        /// call, so repeated Init calls from Refresh don't add duplicate handlers. Any exception
        /// leaves the field null and is swallowed without being published.
        /// </summary>
        private void InitUSBResourcesListener()
        {
            try
            {
                if (_USBResources == null)
                {
                    _USBResources = new USBDeviceListener();
                    _USBResources.USBDeviceRemoved += new DeviceRemoved(_USBResources_USBDeviceRemoved);
                    _USBResources.USBDeviceAdded += new DeviceAdded(_USBResources_USBDeviceAdded);
                }
            }
            catch
            {
                _USBResources = null;
            }
        }

        /// <summary>
        /// Filters are built first and the listener second. Both callees catch their own
        /// exceptions, so a failure in one does not stop the other.
        /// </summary>
        private void Init()
        {
            try
            {
                InitFilters();
                InitUSBResourcesListener();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised without arguments from the listener's callbacks, on whatever thread delivers
        /// those callbacks, which need not be the UI thread.
        /// </summary>
        public event DeviceRemoved DeviceRemovedEvent;
        public event DeviceAdded DeviceAddedEvent;      
      
        #endregion

        #region Constructor

        /// <summary>
        /// Registers with the SettingsManager singleton only after Init, so the device enumeration
        /// already exists at registration. Dispose undoes the registration.
        /// </summary>
        public CaptureResorcesManager()
        {
            Init();     
            
            // Register to SettingsPane.
            SettingsManager.Instance.Register(this);
        }
        #endregion
        
        #region Get

        /// <summary>
        /// Returns null when no video device exists. With no moniker stored, the first device is
        /// returned; otherwise the collection's GetFilter resolves the stored moniker. For example,
        /// after SetCurrentVideo(2) the third device's moniker is stored and is what gets looked up
        /// here.
        /// </summary>
        public DirectX.Capture.Filter GetCurrentVideo()
        {            
            if (!IsVideoSourcesAvailable)
                return null;

            lock (filters)
            {
                if (string.IsNullOrEmpty(_CurrentVideoFilterMonikerName))
                    return filters.VideoCaptureDevices[0];
                return filters.VideoCaptureDevices.GetFilter(_CurrentVideoFilterMonikerName);
            }
        }

        /// <summary>
        /// Returns the stored moniker string, not the display name. The result is empty when there
        /// is no video device or none has been chosen yet.
        /// </summary>
        public string GetCurrentVideoDeviceName()
        {
            if (!IsVideoSourcesAvailable)
                return string.Empty;

            return _CurrentVideoFilterMonikerName;
        }

        /// <summary>
        /// Audio counterpart of GetCurrentVideoDeviceName: returns the stored moniker, or empty
        /// when no audio device exists.
        /// </summary>
        public string GetCurrentAudioDeviceName()
        {
            if (!IsAudioSourcesAvailable)
                return string.Empty;

            return _CurrentAudioFilterMonikerName;
        }

        #endregion

        #region Public

        /// <summary>
        /// Only the upper bound is clamped: an index at or beyond the count selects device 0, so
        /// with 2 devices index 5 picks the first one. The index must be non-negative, because it
        /// goes straight to the collection indexer.
        /// </summary>
        public void SetCurrentVideo(int index)
        {
            if (!IsVideoSourcesAvailable)
                return;

            lock (filters)
            {
                int totalcount = filters.VideoCaptureDevices.Count;
                if (index >= totalcount)
                    index = 0;

                _CurrentVideoFilterName = filters.VideoCaptureDevices[index].Name;
                _CurrentVideoFilterMonikerName = filters.VideoCaptureDevices[index].MonikerString;
            }
        }

        /// <summary>
        /// Same clamping and storage as the index overload for video, applied to the audio capture
        /// collection.
        /// </summary>
        public void SetCurrentAudio(int index)
        {
            if (!IsAudioSourcesAvailable)
                return;

            lock (filters)
            {
                int totalcount = filters.AudioCaptureDevices.Count;
                if (index >= totalcount)
                    index = 0;

                _CurrentAudioFilterName = filters.AudioCaptureDevices[index].Name;
                _CurrentAudioFilterMonikerName = filters.AudioCaptureDevices[index].MonikerString;
            }
        }

        /// <summary>
        /// Returns at once when the moniker is already selected. Otherwise it scans the video
        /// devices for an exact moniker match and stores that device's name and moniker. When
        /// nothing matches, SetCurrentVideo(0) selects the first device, and that call re-enters
        /// the lock on the same thread, which Monitor permits.
        /// </summary>
        public void SetCurrentVideo(string moniker)
        {
            if (!IsVideoSourcesAvailable)
                return;

            lock (filters)
            {
                if (_CurrentVideoFilterMonikerName == moniker)
                    return;

                foreach (Filter current in filters.VideoCaptureDevices)
                {
                    if (moniker == current.MonikerString)
                    {
                        _CurrentVideoFilterName = current.Name;
                        _CurrentVideoFilterMonikerName = current.MonikerString;
                        return;
                    }
                }

                //no matching device, reset first capture video.
                SetCurrentVideo(0);
            }
        }

        /// <summary>
        /// Returns null when no audio device exists, and the first audio device while no moniker is
        /// stored. Otherwise the stored moniker is resolved through GetFilter.
        /// </summary>
        public Filter GetCurrentAudio()
        {
            if (!IsAudioSourcesAvailable)
                return null;
            
            lock (filters)
            {
                if (string.IsNullOrEmpty(_CurrentAudioFilterMonikerName))
                    return filters.AudioCaptureDevices[0];

                return filters.AudioCaptureDevices.GetFilter(_CurrentAudioFilterMonikerName);
            }
        }

        /// <summary>
        /// Audio counterpart of the moniker overload: an already-selected moniker is a no-op, and
        /// an unmatched one falls back to SetCurrentAudio(0) under the same reentrant lock.
        /// </summary>
        public void SetCurrentAudio(string moniker)
        {
            if (!IsAudioSourcesAvailable)
                return;
            
            lock (filters)
            {
                if (_CurrentAudioFilterMonikerName == moniker)    
                    return;

                foreach (Filter current in filters.AudioCaptureDevices)
                {
                    if (moniker == current.MonikerString)
                    {
                        _CurrentAudioFilterName = current.Name;
                        _CurrentAudioFilterMonikerName = current.MonikerString;
                        return;
                    }
                }

                //no matching device, reset first capture audio.
                SetCurrentAudio(0);
            }
        }

        /// <summary>
        /// Rebuilds the device enumeration while keeping the existing listener. The stored names
        /// and monikers are left untouched, so a selection persists across refreshes.
        /// </summary>
        public void Refresh()
        {
            try
            {
                Init();
            }
            catch(Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }       

        #endregion

        #region Public Properties

        /// <summary>
        /// Builds a new moniker-to-name map on each read, which is empty when filters is null.
        /// Because monikers are the keys, two entries with the same moniker make Add throw, and the
        /// catch then returns null instead of a partial map.
        /// </summary>
        public Dictionary<string, string> VideoDevicesList
        {
            get
            {
                try
                {
                    Dictionary<string, string> devices = new Dictionary<string, string>();
                    if (filters != null)
                    {
                        foreach (Filter current in filters.VideoCaptureDevices)
                            devices.Add(current.MonikerString, current.Name);
                    }
                    return devices;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same construction as VideoDevicesList, over the audio capture devices. A duplicate
        /// moniker likewise yields null.
        /// </summary>
        public Dictionary<string, string> AudioDevicesList
        {
            get
            {
                try
                {
                    Dictionary<string, string> devices = new Dictionary<string, string>();
                    if (filters != null)
                    {
                        foreach (Filter current in filters.AudioCaptureDevices)
                            devices.Add(current.MonikerString, current.Name);
                    }
                    return devices;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same moniker-to-name map, built from the video compressors.
        /// </summary>
        public Dictionary<string, string> VideoCompressorsList
        {
            get
            {
                try
                {
                    Dictionary<string, string> devices = new Dictionary<string, string>();
                    if (filters != null)
                    {
                        foreach (Filter current in filters.VideoCompressors)
                            devices.Add(current.MonikerString, current.Name);
                    }
                    return devices;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same moniker-to-name map, built from the audio compressors.
        /// </summary>
        public Dictionary<string, string> AudioCompressorsList
        {
            get
            {
                try
                {
                    Dictionary<string, string> devices = new Dictionary<string, string>();
                    if (filters != null)
                    {
                        foreach (Filter current in filters.AudioCompressors)
                            devices.Add(current.MonikerString, current.Name);
                    }
                    return devices;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Hands out the enumeration's video capture collection. The result is null when filters
        /// was never built or the access throws.
        /// </summary>
        public FilterCollection VideoCaptureDevices
        {
            get
            {
                try
                {
                    if (filters == null)
                        return null;
                    return filters.VideoCaptureDevices;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Audio capture collection, with the same null results as VideoCaptureDevices.
        /// </summary>
        public FilterCollection AudioCaptureDevices
        {
            get
            {
                try
                {
                    if (filters == null)
                        return null;
                    return filters.AudioCaptureDevices;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Video compressor collection, or null when filters is missing or the access throws.
        /// </summary>
        public FilterCollection VideoCompressors
        {
            get
            {
                try
                {
                    if (filters == null)
                        return null;
                    return filters.VideoCompressors;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Audio compressor collection, or null when filters is missing or the access throws.
        /// </summary>
        public FilterCollection AudioCompressors
        {
            get
            {
                try
                {
                    if (filters == null)
                        return null;
                    return filters.AudioCompressors;
                }
                catch
                {
                    return null;
                }
            }
        }
        #endregion

        #region Public Booleans

        /// <summary>
        /// True only when filters exists and has at least one video capture device; any exception
        /// reads as false. Every video selection and lookup method uses this as its guard before
        /// indexing the collection.
        /// </summary>
        [Setting]
        public bool IsVideoSourcesAvailable
        {
            get
            {
                try
                {
                    if (filters == null)
                        return false;

                    return filters.VideoCaptureDevices != null && filters.VideoCaptureDevices.Count > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Audio counterpart: at least one audio capture device is needed. It guards every audio
        /// selection and lookup.
        /// </summary>
        [Setting]
        public bool IsAudioSourcesAvailable
        {
            get
            {
                try
                {
                    if (filters == null)
                        return false;

                    return filters.AudioCaptureDevices != null && filters.AudioCaptureDevices.Count > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True when at least one video compressor is enumerated, and false on a missing
        /// enumeration or an exception.
        /// </summary>
        [Setting]
        public bool IsVideoCompressorsAvailable
        {
            get
            {
                try
                {
                    if (filters == null)
                        return false;

                    return filters.VideoCompressors != null && filters.VideoCompressors.Count > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True when at least one audio compressor is enumerated, and false on a missing
        /// enumeration or an exception.
        /// </summary>
        [Setting]
        public bool IsAudioCompressorsAvailable
        {
            get
            {
                try
                {
                    if (filters == null)
                        return false;

                    return filters.AudioCompressors != null && filters.AudioCompressors.Count > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Forwards the listener's add notification. The null check skips the call while nobody is
        /// subscribed to DeviceAddedEvent.
        /// </summary>
        void _USBResources_USBDeviceAdded()
        {
            if (DeviceAddedEvent != null)
                DeviceAddedEvent();
        }

        /// <summary>
        /// Forwards the listener's remove notification to DeviceRemovedEvent subscribers, if any.
        /// </summary>
        void _USBResources_USBDeviceRemoved()
        {
            if (DeviceRemovedEvent != null)
                DeviceRemovedEvent();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Unregisters from SettingsManager, then detaches both handlers before disposing the
        /// listener, so no later callbacks reach this instance. Removing a new delegate instance
        /// works because delegate removal matches on target and method. After filters is dropped,
        /// the availability checks return false, so the setters do nothing and the getters return
        /// null or empty.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SettingsManager.Instance.Unregister(this);

                filters = null;
                if (_USBResources != null)
                {
                    _USBResources.USBDeviceRemoved -= new DeviceRemoved(_USBResources_USBDeviceRemoved);
                    _USBResources.USBDeviceAdded -= new DeviceAdded(_USBResources_USBDeviceAdded);
                    _USBResources.Dispose();
                }
                _USBResources = null;
            }           
            base.Dispose(disposing);
        }

        #endregion
    }
}
