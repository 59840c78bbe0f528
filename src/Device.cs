/*
 * Computes static screen data once in InitDeviceData from the screen pixels and the main camera: a
 * content scale against a 1.775 height-to-width ratio, an image set and suffix chosen by nearest
 * aspect, and the view size in world units. The getters return their initial values until that
 * call.
 */
using UnityEngine;
using System.Collections.Generic;

public class Device {
	
	public static int GetAndroidSDKLevel() 
	{
		using ( var version = new AndroidJavaClass("android.os.Build$VERSION") ) {
			return version.GetStatic<int>("SDK_INT");
		}
	}
	
	public enum ImageSetType
	{
		IPhoneFour = 0,
		IPhoneFive = 1,
		IPad = 2,
		IPadRetina = 3,
	}
	
	private static ImageSetType _imageSetType;
	private static bool didInitDeviceData = false;
	private static string _imageSuffix = string.Empty;
	private static float _orthoScreenWidth = 0;
	private static float _orthoScreenHeight = 0;
	
	private static float _contentScale = 1;
	private static float _contentScaleMax = 1;
	
	private static ScreenMargin _screenMargin = new ScreenMargin(0, 0, 0, 0);
	
	public struct ScreenMargin
	{
		public float top, bottom;
		public float left, right;
		
		public ScreenMargin(float top, float bottom, float left, float right)
		{
			this.top = top;
			this.bottom = bottom;
			this.left = left;
			this.right = right;
		}
	}
	
	public static ImageSetType imageSetType { get {return _imageSetType; }}
	public static string imageSuffix { get { return _imageSuffix; }}
	public static float orthoScreenWidth { get { return _orthoScreenWidth; }}
	public static float orthoScreenHeight { get { return _orthoScreenHeight; }}
	public static float contentScale { get { return _contentScale; }}
	public static float contentScaleMax { get { return _contentScaleMax; }}
	public static ScreenMargin screenMargin { get { return _screenMargin; }}
	
	public static void InitDeviceData()
	{
		// Only the first call measures; later calls keep those values.
		if (Device.didInitDeviceData) return;
		Device.didInitDeviceData = true;
		
		var width = (float)Screen.width;
		var height = (float)Screen.height;

		// 3:2 = 1.5, 16:9 = 1.7778, 4:3 = 1.3333
		var iPhoneFourAspect = 1.5f;
		var iPhoneFiveAspect = 1.775f;
		var ipadAspect = 1.3333333f;
		var retinaScreenSize = 2048 * 1536;
		
		var screenSize = width * height;
		var screenRatio = height / width;
		
		var maxAspect = iPhoneFiveAspect / screenRatio;
		// A 1080x2340 screen has ratio 2.167, so maxAspect is 0.819: contentScale is 0.819 and
		// contentScaleMax is floored at 0.9; ratios up to about 1.79 give 1.
		_contentScale = (maxAspect > 0.99f) ? 1 : maxAspect;
		_contentScaleMax = (_contentScale < 0.9f) ? 0.9f : _contentScale;
		
		_screenMargin = new ScreenMargin(0, 0, 0, 0);
		
		// True when the screen has more than 80% of the pixels of 2048x1536; 1024x768 gives 4 and
		// is false.
		var isRetina = (retinaScreenSize / screenSize) < 1.25;
		var aspects = new List<float>(2);
		
		aspects.Add(iPhoneFourAspect);
		aspects.Add(iPhoneFiveAspect);
		aspects.Add(ipadAspect);
		
		float min = 100;
		float finalIndex = -1;
		
		// Nearest aspect wins and a tie keeps the earlier entry; ratio 1.6 is 0.1 from 1.5, so
		// index 0.
		for (int i = 0; i < aspects.Count; i++)
		{
			float v = Mathf.Abs(aspects[i] - screenRatio);
			if (v < min)
			{
				finalIndex = i;
				min = v;
			}
		}

		if (finalIndex == 0)
		{
			_imageSuffix = string.Empty;
			_imageSetType = ImageSetType.IPhoneFour;
		}
		else if (finalIndex == 1)
		{
			_imageSuffix = string.Empty;
			_imageSetType = ImageSetType.IPhoneFive;
		} 
		else if (finalIndex == 2)
		{
			if (isRetina)
			{	
				_imageSuffix = "-ipadhd";
				_imageSetType = ImageSetType.IPadRetina;
			}
			else
			{
				_imageSuffix = "-ipad";
				_imageSetType = ImageSetType.IPad;
			}
		}
		
		// With orthographicSize 5 on 768x1024 this gives height 10 and width 7.5.
		_orthoScreenHeight = Camera.main.orthographicSize * 2;
		_orthoScreenWidth = _orthoScreenHeight * (width / height);
	}
}
