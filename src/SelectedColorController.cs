/*
 * Keeps a selected color in both RGBA and HSV form. Either Select overload stores the form it is
 * given, converts it to the other through Colorist, then shows the alpha on the slider and the
 * color, forced opaque, on the image. Both property setters go through Select, so the two forms
 * stay in step.
 */
using Empyrean.Utils;
using UnityEngine;
using UnityEngine.UI;

public class SelectedColorController : MonoBehaviour
{
	[SerializeField]
	private Image colorImage;

	[SerializeField]
	private Color rgba;

	[SerializeField]
	private HSVColor hsv;

	[SerializeField]
	private Slider slider;

	public Color RGBA
	{
		get
		{
			return this.rgba;
		}
		set
		{
			this.Select(value);
		}
	}

	public HSVColor HSV
	{
		get
		{
			return this.hsv;
		}
		set
		{
			this.Select(value);
		}
	}

	public void Select(Color rgba)
	{
		this.rgba = rgba;
		this.hsv = Colorist.RGBtoHSV(rgba);
		this.SetupComponents(rgba);
	}

	public void Select(HSVColor hsv)
	{
		this.rgba = Colorist.HSVtoRGB(hsv);
		this.hsv = hsv;
		this.SetupComponents(this.rgba);
	}

	private void SetupComponents(Color rgba)
	{
		this.slider.value = rgba.a;
		this.colorImage.color = new Color(rgba.r, rgba.g, rgba.b, 1f);
	}
}
