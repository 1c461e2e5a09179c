/*
 * Declares four delegate signatures: two take an int channel index, one an Exception, and one
 * takes nothing.
 */
using System;

namespace FeedChaser_core
{
	public delegate void RefreshingEventHandler(int channelIndex);
	public delegate void RefreshingFailedEventHandler(Exception e);
	public delegate void RefreshingDoneEventHandler();
	public delegate void NewItemArrivedEventHandler(int channelIndex);
}
