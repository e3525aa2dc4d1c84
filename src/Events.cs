/*
 * Declares generic event delegates pairing a typed sender with EventArgs or an EventArgs subtype.
 */
using System;
using UnityEngine;

public delegate void GenericEventHandler<TSender>(TSender sender, EventArgs e);
public delegate void GenericEventHandler<TSender, TEventArgs>(TSender sender, TEventArgs e) where TEventArgs : EventArgs;
