/*
 * Declares the callback signature for playback completion, passing the sender and an
 * AsyncCompletedEventArgs that can carry an error, a cancellation flag and user state.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Timers;
namespace Selmetra.Thermography.AudioLib {
	public delegate void AudioPlaybackCompletedEventHandler(Object sender, AsyncCompletedEventArgs evtArgs);
} // Selmetra.Thermography.AudioLib
