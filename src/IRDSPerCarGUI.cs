using System;
using UnityEngine;


/// <summary>
/// Serializable lets Unity store and edit these public fields on the owning component; the Obsolete
/// error flag makes any code that references the type fail to compile.
/// </summary>
[Serializable]
[System.Obsolete("Deprecated class, replaced with new UI class",true)]
public class IRDSCarHUDSettings
{
		public int GearfontSize;
		public Color gearColor;
		/// <summary>
		/// These inspector defaults apply only until a serialized value overrides them.
		/// </summary>
		public float gearOffSetX = 762.0f;
		public float gearOffSetY = 510.0f;
		/// <summary>
		/// Start overwrites this pair with the full screen size, with no dial size subtracted.
		/// </summary>
		public float gearScreenWidth;
		public float gearScreenHeight;
		public bool gearGui;
		public float gearDepth;
		public Font gearFont;
		public FontStyle gearFontStyle;
		
		public int speedfontSize;
		public Color speedColor;
		public float speedOffSetX = 762.0f;
		public float speedOffSetY = 510.0f;
		public float digitalSpeedScreenWidth;
		public float digitalSpeedScreenHeight;
		public bool digitalSpeed;
		public float speedDepth;
		public Font speedFont;
		public FontStyle speedFontStyle;
		
		public IRDSCarGUI.DigitalOdometerType digitalOdometerType;
		
		//Turbo Gauge parameters
		public float turboGaugeDialscreenWidth;
		/// <summary>
		/// This pair and the other *DialscreenWidth/Height pairs are outputs written by Start from
		/// the matching dial width and height, so values set in the inspector are replaced.
		/// </summary>
		public float turboGaugeDialscreenHeight;
		public Texture2D needleTurboTex;
		public Vector2 dialTurboPos;
		public float stopTurboAngle;
		public float topTurboAngle;
		public float dialTurboWidth;
		public float dialTurboHeight;
		public float needleTurboWidth;
		public float needleTurboHeight;
		public Texture dialTurboTexture;
		public Vector2 needleCenterTurbo;
		public bool turboGui;
		public float turboDepth;
		
		//speedometer paramaters
		public float speedGaugeDialscreenWidth;
		public float speedGaugeDialscreenHeight;
		public Texture2D needleSpeedoTex;
		public Vector2 dialSpeedoPos;
		public float stopSpeedoAngle;
		public float topSpeedoAngle;
		public float dialSpeedoWidth;
		public float dialSpeedoHeight;
		public float needleSpeedoWidth;
		public float needleSpeedoHeight;
		public Texture dialSpeedoTexture;
		public Vector2 needleCenterSpeedo;
		public float topSpeed;
		public float speedGaugeDepth;
		public float proportionalSize; //Bad naming, used *only* in per-car GUI
		public bool analogSpeed;
		
		//accelerometer parameters
		public float rpmGaugeDialscreenWidth;
		public float rpmGaugeDialscreenHeight;
		public Texture2D needleAcceloTex;
		public Vector2 dialAcceloPos;
		public float stopAcceloAngle;
		public float topAcceloAngle;
		public float dialAcceloWidth;
		public float dialAcceloHeight;
		public float needleAcceloWidth;
		public float needleAcceloHeight;
		public Texture dialAcceloTexture;
		public Vector2 needleCenterAccelo;
		public bool analogTachoGauge;
		public float tachoanalogDepth;
		public float topRpm;
		
		//tachometer paramaters
		public float rpmBarDialscreenWidth;
		public float rpmBarDialscreenHeight;
		public Vector2 dialPos;
		public float dialRpmWidth;
		public float dialRpmHeight;
		public Texture tachoBarTexture;
		public Texture tachoBGTexture;
		public bool analogTachoBar;
		public float tachoBarDepth1;
		public float tachoBarDepth2;
		public float tachobarBKOverSize = 0.1f;
						
		//FuelBar parameters
		public float fuelBarDialscreenWidth;
		public float fuelBarDialscreenHeight;
		public Vector2 dialFuelPos;
		public float dialFuelWidth;
		public Texture fuelBarTexture;
		public Texture fuelBGTexture;
		public float dialFuelHeight;
		public bool analogBarFuel;
		public float fuelBarDepth1;
		public float fuelBarDepth2;
		
		//FuelGauge parameters
		public float fuelGaugeDialscreenWidth;
		public float fuelGaugeDialscreenHeight;
		public Texture2D needleFuelGaugeTex;
		public Vector2 dialFuelGaugePos;
		public float stopFuelGaugeAngle;
		public float topFuelGaugeAngle;
		public float dialFuelGaugeWidth;
		public float dialFuelGaugeHeight;
		public float needleFuelGaugeWidth;
		public float needleFuelGaugeHeight;
		
		public Texture dialFuelTexture;
		
		public Vector2 needleCenterFuelGauge;
		public bool analogFuelGauge;
		public float fuelAnalogDepth;
		
		public Texture2D tireTexture;
		public Vector2 tirePos;
		public float tireSize;
		public float tireScreenWidth;
		public float tireScreenHeight;
		public int tireDepth;
		public bool tireGui;
	
		}
	
	/// <summary>
	/// The error flag on Obsolete turns any reference to this component into a compile error.
	/// </summary>
	[System.Obsolete("Deprecated class, replaced with new UI class",true)]
		public class IRDSPerCarGUI : MonoBehaviour
		{		
		[System.Obsolete("Deprecated Not used ")]
		public IRDSCarHUDSettings carHud;
		public bool useGlobalCarHUD = true;
		
		/// <summary>
		/// Unity calls this once before the component's first frame. carHud must be non-null here,
		/// because every line reads or writes its fields.
		/// </summary>
		public void Start ()
		{
			//per-car GUI setting calculations
			carHud.proportionalSize = Screen.width / 1500.0f;
			//tachometer calculations
			carHud.rpmBarDialscreenWidth = Screen.width - (carHud.dialRpmWidth * carHud.proportionalSize);
			// Height is also scaled by the factor taken from screen width, so dials keep their
			// aspect ratio. Example: with a 1920x1080 screen the factor is 1920/1500 = 1.28, so a
			// dialRpmHeight of 100 gives 1080 - 128 = 952.
			carHud.rpmBarDialscreenHeight = Screen.height - (carHud.dialRpmHeight * carHud.proportionalSize);
				
			//analog accelerometer calculations
			carHud.rpmGaugeDialscreenWidth = Screen.width - (carHud.dialAcceloWidth * carHud.proportionalSize);
			carHud.rpmGaugeDialscreenHeight = Screen.height - (carHud.dialAcceloHeight * carHud.proportionalSize);

			//Turbo calculations
			carHud.turboGaugeDialscreenWidth = Screen.width - (carHud.dialTurboWidth * carHud.proportionalSize);
			carHud.turboGaugeDialscreenHeight = Screen.height - (carHud.dialTurboHeight * carHud.proportionalSize);

			//analog speedometer calculations		
			carHud.speedGaugeDialscreenWidth = Screen.width - (carHud.dialSpeedoWidth * carHud.proportionalSize);
			carHud.speedGaugeDialscreenHeight = Screen.height - (carHud.dialSpeedoHeight * carHud.proportionalSize);

			//Fuelbar calculations
			carHud.fuelBarDialscreenWidth = Screen.width - (carHud.dialFuelWidth * carHud.proportionalSize);
			carHud.fuelBarDialscreenHeight = Screen.height - (carHud.dialFuelHeight * carHud.proportionalSize);
		
			//Analog fuelGauge calculations
			carHud.fuelGaugeDialscreenWidth = Screen.width - (carHud.dialFuelGaugeWidth * carHud.proportionalSize);
			carHud.fuelGaugeDialscreenHeight = Screen.height - (carHud.dialFuelGaugeHeight * carHud.proportionalSize);
			
			//tire GUI calculations
			if(carHud.tireTexture){
				// Texture pixels are multiplied first by tireSize and then by the screen factor.
				// Example: a 64-pixel texture, tireSize 2 and a factor of 1.28 give 163.84 pixels,
				// subtracted from the screen width.
				carHud.tireScreenWidth = Screen.width - ((carHud.tireTexture.width * carHud.tireSize) * carHud.proportionalSize);
				carHud.tireScreenHeight = Screen.height - ((carHud.tireTexture.height * carHud.tireSize) * carHud.proportionalSize);
			}
			//CarGear
			carHud.gearScreenWidth = Screen.width;
			carHud.gearScreenHeight = Screen.height;
			//digital speedometer
			carHud.digitalSpeedScreenWidth = Screen.width;
			carHud.digitalSpeedScreenHeight = Screen.height;
					
			}//end Start
		}//end IRDSPerCarGUI
