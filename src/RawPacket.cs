/*
 * Turns one hex-encoded sensor packet into a version byte, three gyro rates, three accelerometer
 * readings and a temperature. It then estimates tilt angles with a complementary filter that
 * blends integrated gyro angles with accelerometer angles. The previous time and blended angles
 * are kept in fields between calls. Packets must therefore be parsed in arrival order on one
 * instance. Results are stored in public fields and also returned as a dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class RawPacket : MonoBehaviour {

	byte versionCode;			// 버전 코드
	float IX; float IY; float IZ;					// I번 자이로 센서 값
	float AX; float AY; float AZ;					// I번 Accelerometer 센서 값
	float temp;						// 온도

	// 센서로 부터 계산된 값
	// 자이로 센서의 단점을 보완하여 accelAngle, gyroAngle를 혼합하여 angle이라는 값으로 오일러 각도를 구한다. 
	public float accelAngleX, accelAngleY, accelAngleZ;				// 가속도 센서로 얻은 각도 값
	public float gyroAngleX, gyroAngleY, gyroAngleZ;				// 자이로 센서로 얻은 각도 값
	public float angleX, angleY, angleZ;
	public float temperature;

	float gyroX, gyroY, gyroZ; 							// 자이로 측정 값 ( 변화율 )
	float accelX, accelY, accelZ;						// 가속도 측정 값
	float baseGyroX, baseGyroY, baseGyroZ;						// 기준값

	int prevTime = 0;
	float prevAngleX, prevAngleY, prevAngleZ;
	float prevGyroAngleX, prevGyroAngleY, prevGyroAngleZ;

	public void Device_Callback(string result)
	{
	}

    public Dictionary<string, float> ParsePacket(string hexValue)
    {
        Dictionary<string, float> param = new Dictionary<string, float>();

        // A full packet is 30 hex characters: a 2-character version byte, then seven 4-character
        // fields. Shorter input returns the empty dictionary, and characters past 30 are ignored.
        if (hexValue.Length < 30)
            return param;

        string hexStr = ""; int index = 0; 

        for (int i = 0; i < 8; i++)
        {
            if (i == 0)
            {
                hexStr = "0x" + hexValue.Substring(index, 2);
                index += 2;
            }
            else 
            {
                hexStr = "0x" + hexValue.Substring(index, 2) + hexValue.Substring(index + 2, 2);
                index += 4;                
            }

            if (i == 0)
            {
                versionCode = System.Convert.ToByte(hexStr, 16);
            }
            else if (i == 1) 
            {
                // Convert.ToInt16 with base 16 reads the four digits as a signed 16-bit value, so
                // "FFFE" becomes -2; a non-hex character throws FormatException.
                IX = System.Convert.ToInt16(hexStr, 16);
            }
            else if (i == 2) 
            {
                IY = System.Convert.ToInt16(hexStr, 16);
            }
            else if (i == 3) 
            {
                IZ = System.Convert.ToInt16(hexStr, 16);
            }
            else if (i == 4) 
            {
                AX = System.Convert.ToInt16(hexStr, 16);
            }
            else if (i == 5) 
            {
                AY = System.Convert.ToInt16(hexStr, 16);
            }
            else if (i == 6) 
            {
                AZ = System.Convert.ToInt16(hexStr, 16);
            }
            else if (i == 7) 
            {
                temp = System.Convert.ToInt16(hexStr, 16);
                // A raw 0 gives 36.53 and a raw 340 gives 37.53.
                temperature = temp / 340.0f + 36.53f;
            }
        }

        float scalefFactor = 131.0f; // LSB Sensitivity Scale Factor
        // The base offset is subtracted before scaling: raw 655 with a base of 0 gives a rate of
        // 5.
        gyroX = (IX - baseGyroX) / scalefFactor;
        gyroY = (IY - baseGyroY) / scalefFactor;
        gyroZ = (IZ - baseGyroZ) / scalefFactor;

        accelX = AX; accelY = AY; accelZ = AZ;

        //엑셀 각도 계산
        float RADIANS_TO_DEGREES = 180 / 3.14159f;

        //각 엑셀의 롤, 피치 각도
        accelAngleY = (float)(System.Math.Atan(-1.0f * accelX / System.Math.Sqrt(System.Math.Pow(accelY, 2) + System.Math.Pow(accelZ, 2))) * RADIANS_TO_DEGREES);
        // Each angle is the arctangent of one axis over the length of the other two, in degrees;
        // if all three readings are zero, the result is 0/0 and the angle is NaN.
        accelAngleX = (float)(System.Math.Atan(accelY / System.Math.Sqrt(System.Math.Pow(accelX, 2) + System.Math.Pow(accelZ, 2))) * RADIANS_TO_DEGREES);

        //각 엑셀의 Yaw각도
        accelAngleZ = (float)(System.Math.Atan(accelZ / System.Math.Sqrt(System.Math.Pow(accelX, 2) + System.Math.Pow(accelY, 2))) * RADIANS_TO_DEGREES);

        //자이로 센서 각도 계산
        int time = System.Environment.TickCount;
        // The first packet has no earlier one to integrate from, so its dt is 0.
        if (prevTime == 0)
        {
            prevTime = time;
        }
        float dt = (time - prevTime) / 1000.0f;

        //각각의 축에 변화량 적분하여 각도 구함
        gyroAngleX = gyroX * dt + prevAngleX;
        gyroAngleY = gyroY * dt + prevAngleY;
        gyroAngleZ = gyroZ * dt + prevAngleZ;

        //최종 각도 = 자이로 센서각도(96%) + 엑셀센서각도(4%)
        float alpha = 0.96f;
        // Example: prevAngleX 10, gyroX 5 and dt 0.02 give gyroAngleX 10.1; with accelAngleX 12,
        // angleX = 0.96*10.1 + 0.04*12 = 10.176.
        angleX = (float)(alpha * gyroAngleX + (1.0 - alpha) * accelAngleX);
        angleY = (float)(alpha * gyroAngleY + (1.0 - alpha) * accelAngleY);
        angleZ = (float)(alpha * gyroAngleZ + (1.0 - alpha) * accelAngleZ);

        print("[PACKET] Version: " + versionCode + " IX: " + IX + ", IY: " + IY + ", IZ: " + IZ + ", AX: " + AX + ", AY: " + AY + ", AZ: " + AZ + ", temp: " + temp);
        print("[PACKET] Gryo: " + gyroX + ", " + gyroY + ", " + gyroZ);
        print("[PACKET] AccelAngle: " + accelAngleX + ", " + accelAngleY + ", " + accelAngleZ + " angle: " + angleX + ", " + angleY + ", " + angleZ + " temparture: " + temperature);

        prevTime = time;
        prevAngleX = angleX; prevAngleY = angleY; prevAngleZ = angleZ;
        prevGyroAngleX = gyroAngleX; prevGyroAngleY = gyroAngleY; prevGyroAngleZ = gyroAngleZ;

        // Temperature and the version byte are not in the dictionary; temperature is read from its
        // public field.
        param["gyroX"] = gyroX; param["gyroY"] = gyroY; param["gyroZ"] = gyroZ;
        param["accelAngleX"] = accelAngleX; param["accelAngleY"] = accelAngleY; param["accelAngleZ"] = accelAngleZ;
        param["angleX"] = angleX; param["angleY"] = angleY; param["angleZ"] = angleZ;
        param["IX"] = IX; param["IY"] = IY; param["IZ"] = IZ; param["AX"] = AX; param["AY"] = AY; param["AZ"] = AZ;
        return param;
    }
}
