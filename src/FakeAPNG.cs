/*
 * Plays a folder of PNG files as a frame animation inside an Image control. Setting Path loads
 * every *.png in the folder. A DispatcherTimer created on Loaded then advances CurrentIndex once
 * per frame, and each change swaps Source to that frame. FrameIndex switches between fixed-frame
 * display (zero or more) and timed playback (negative). When Repeat is false, running past the
 * last frame raises the bubbling PlayFinished event and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EasyClassServer {
    class FakeAPNG : Image {
        public static readonly RoutedEvent PlayFinishedEvent = EventManager.RegisterRoutedEvent("PlayFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FakeAPNG));
        /// <summary>
        /// Created only in the Loaded handler, so it is null until the control first loads; every
        /// use checks for that.
        /// </summary>
        DispatcherTimer _Timer = null;
        List<ImageSource> _Images = new List<ImageSource>();
        /// <summary>
        /// -1 means "play", so a freshly loaded control starts animating at once.
        /// </summary>
        int _FrameIndex = -1;
        public FakeAPNG() {
            this.Loaded += FakeAPNG_Loaded;
            this.Unloaded += FakeAPNG_Unloaded;
        }

        void FakeAPNG_Unloaded(object sender, RoutedEventArgs e) {
            if (_Timer != null) {
                _Timer.Stop();
            }
        }

        void FakeAPNG_Loaded(object sender, RoutedEventArgs e) {
            _Timer = new DispatcherTimer();
            // Integer division: the default 25 fps gives 40 ms per tick. Fps is only read here,
            // when the control loads.
            _Timer.Interval = TimeSpan.FromMilliseconds(1000 / Fps);
            _Timer.Tick += Timer_Tick;
            if (FrameIndex < 0)
                _Timer.Start();
        }
        public int FrameIndex {
            get { return _FrameIndex; }
            // Zero or more freezes the animation on that frame. A negative value rewinds to frame
            // 0 and resumes the timer.
            set {
                if (_FrameIndex != value) {
                    _FrameIndex = value;
                    if (_FrameIndex >= 0) {
                        if (_Timer != null) {
                            _Timer.Stop();
                        }
                        CurrentIndex = _FrameIndex;
                    }
                    else {
                        CurrentIndex = 0;
                        if (_Timer != null) {
                            _Timer.Start();
                        }
                    }
                }
            }
        }

        void Timer_Tick(object sender, EventArgs e) {
            CurrentIndex++;
        }

        int _CurrentIndex = 0;
        public int CurrentIndex {
            get { return _CurrentIndex; }
            set {
                int newIndex = value;
                // Example with 10 frames: a tick from 9 asks for 10. With Repeat on, that wraps to
                // 0. With it off, PlayFinished is raised and the index stays at 9.
                if (newIndex >= _Images.Count) {
                    if (Repeat) {
                        newIndex = 0;
                    }
                    else {
                        this.RaiseEvent(new RoutedEventArgs(PlayFinishedEvent, this));
                        _Timer?.Stop();
                        return;
                        // STOP!
                    }
                }

                _CurrentIndex = newIndex;
                // The bounds check covers an empty frame list: the index is stored but Source is
                // left unchanged.
                if (_Images.Count > _CurrentIndex) {
                    Source = _Images[_CurrentIndex];
                }
            }
        }
        int _Fps = 25;
        public int Fps {
            get { return _Fps; }
            set {
                if (_Fps != value) {
                    _Fps = value;
                }
            }
        }

        string _Path = null;
        public string Path {
            get { return _Path; }
            set {
                if (_Path != value) {
                    _Path = value;
                    // If the directory does not exist, the path is still stored but the old frames
                    // and index stay as they were.
                    System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(_Path);
                    if (dir.Exists) {
                        _Images.Clear();
                        // Frames are kept in the order EnumerateFiles returns them, and each one
                        // is loaded through its own BitmapImage.
                        foreach (var fi in dir.EnumerateFiles("*.png")) {
                            _Images.Add(new BitmapImage(new Uri(fi.FullName)));
                        }
                        CurrentIndex = 0;
                    }
                }
            }
        }
        bool _Repeat = true;
        public bool Repeat {
            get { return _Repeat; }
            set {
                if (_Repeat != value) {
                    _Repeat = value;
                }
            }
        }
        /// <summary>
        /// Drops every loaded frame and forces a garbage collection so the bitmaps can be
        /// reclaimed. Playback continues over an empty list until Path is set again.
        /// </summary>
        public void Free() {
            _Images.Clear();
            System.GC.Collect();
        }

        public event RoutedEventHandler PlayFinished {
            add { this.AddHandler(PlayFinishedEvent, value); }
            remove { this.RemoveHandler(PlayFinishedEvent, value); }
        }
    }
}
