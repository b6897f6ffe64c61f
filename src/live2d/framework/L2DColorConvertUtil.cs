/*
 * Builds a color-adjustment matrix from hue, saturation and lightness by composing rotations,
 * scales and translations on one L2DMatrix44, using the gray axis (1,1,1) as the reference.
 */
using live2d;
using UnityEngine;
	

namespace live2d.framework
{
		
	public class L2DColorConvertUtil {
		
		public static L2DMatrix44 CreateHslMatrix(float hue, float sat, float light){
			
			Vector3 orgColor = new Vector3(1.0f,1.0f,1.0f);
			Vector3 axisK = new Vector3(1.0f,1.0f,1.0f);
			axisK.Normalize();
			
			//色相
			L2DMatrix44 rotateMat = new L2DMatrix44();
			rotateMat.multRotate(hue,axisK);
			
			//正規化
			Vector3 proc = new Vector3(1.0f, 0.0f, 0.0f);
			Vector3 axisProc = Vector3.Cross(orgColor, proc);
			axisProc.Normalize();

			float angle = -Vector3.Angle(orgColor, proc) / 180f * Mathf.PI;
			
			
			float s;
			if( sat > 0 )
			{
				// Either sign shrinks s by the percent's magnitude, so sat 20 or -20 both give
				// 0.8.
				s = 1 - 0.01f * sat;
			}else{
				s = 1 + 0.01f * sat;
			}

			rotateMat.multRotate( angle *180/Mathf.PI,axisProc);
			rotateMat.multScale(1,s,s);
			rotateMat.multRotate( -angle *180/Mathf.PI,axisProc);
			
			
			
			float v = light * 0.01f;
			// Positive lightness scales colors toward white around (1,1,1), so 30 gives w 0.7,
			// while negative lightness scales toward black.
			if( v > 0 )
			{
				float w = 1 - v;
				rotateMat.multTranslate(1,1,1);
				rotateMat.multScale( w,w,w );
				rotateMat.multTranslate(-1, -1, -1);
			}else{
				float w = 1 + v;
				rotateMat.multScale(w,w,w);
			}
			
			return rotateMat;
		}
	}
}
