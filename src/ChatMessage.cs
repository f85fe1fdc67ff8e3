/*
 * Plain data holder for one chat entry: text fields, a timestamp and an integer height.
 */
using System;
using UnityEngine;

public class ChatMessage{
	public string pseudo;
	public string message;
	public string formatedMessage;
	public DateTime time;
	public int height;
}
