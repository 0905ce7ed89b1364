/*
 * Declares a region enum on a PS4 subclass of PlatformBase.
 */
using UnityEngine;


public class PlatformPS4 : PlatformBase {

	public enum Region {
		America,
		Europe,
		Japan,	
	}
}
