/*
 * Turns notifications from the Bluetooth device into connection state and brushing counts for the
 * game scene. ConnectDevice hands Device_Callback to the device layer, which calls it with JSON
 * text whose result_type selects received data, connect or disconnect. For received packets in the
 * game scene, the parsed accelerometer angles are compared with the previous packet's angles kept
 * in fields. A change larger than the response threshold, on the axis the current brushing step
 * watches, adds a brush count. ShowConnectPopup runs as a coroutine and sets isShowConnectPopup so
 * a later connect notification can close the popup; the player then either retries the last device
 * or returns to the main scene.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class BluetoothManager : DefineClass
{
    GameManager gameManager;
    RawPacket rawPacket;

    /// <summary>
    /// Set while the waiting-for-device message box is open, so that a connect notification closes
    /// it; both answers in ShowConnectPopup clear it again.
    /// </summary>
    public bool isShowConnectPopup;

    /// <summary>
    /// Smallest change in angle between two consecutive packets that counts as a movement, tested
    /// with a strict greater-than, so a change of exactly 14 does not count.
    /// </summary>
    float response = 14;

    // Records the previous angle and compares it against subsequent angles.
    float prevAccelAngleX;
    float prevAccelAngleY;
    float prevAccelAngleZ;

    // Determines the movement patterns
    // Flag values for measuring angle
    int flagX = 0;
    int flagY = 0;
    int flagZ = 0;

    void Start()
    {
        // Cached once here; Device_Callback parses every received packet with rawPacket.
        gameManager = GameManager.Instance;
        rawPacket = GameManager.Instance.rawPacket;
    }

    // connects to device that matches deviceName 
    public void ConnectDevice(string deviceName = "")
    {
        // An empty name, including the default argument, falls back to the last device stored in
        // GameManager, which is how the retry path in ShowConnectPopup reconnects.
        if (deviceName == string.Empty)
        {
            deviceName = GameManager.Instance.lastDevice;
        }

        // Device_Callback is passed as the callback, so connection, packet and disconnection
        // results all arrive there as JSON text.
        GameManager.Instance.bdBluetooth.ConnectDevice(deviceName, Device_Callback);
    }

    // Manages Bluetooth connection, packet and disconnection processes.
    public void Device_Callback(string result)
    {
        string strRawPacketHex = string.Empty;

        // Empty results and JSON without result_type are ignored and change no state.
        if (result == string.Empty)
        {
            return;
        }
        JSONNode node = JSON.Parse(result);

        if (node == null || node["result_type"] == null)
        {
            return;
        }

        if (node["result_type"].Value == "rx")
        {
            // Packet Reception
            if (SceneManager.Instance.currentSceneName == "GameScene")
            {
                // The cast relies on the scene registered under the name GameScene being a
                // GameScene instance.
                GameScene gameScene = (GameScene)SceneManager.Instance.currentScene;

                strRawPacketHex = node["result_data"].Value;
                // Packets shorter than 30 hex characters are dropped before parsing, and the
                // previous angles stay unchanged, so the next full packet is compared with the
                // last full one.
                if (strRawPacketHex.Length < 30)
                {

                    return;
                }
                // parses packet
                Dictionary<string, float> sensorValue = rawPacket.ParsePacket(strRawPacketHex);

				float accelAngleX = sensorValue["accelAngleX"];
                float accelAngleY = sensorValue["accelAngleY"];
                float accelAngleZ = sensorValue["accelAngleZ"];


                // Absolute change per axis since the previous parsed packet; for example, a
                // previous X of 10 and a current X of -5 give 15, which exceeds the threshold of
                // 14.
                float diffAngleGapAccelX = 0;
                float diffAngleGapAccelY = 0;
                float diffAngleGapAccelZ = 0;

                // Detects shaking in the given mode
                diffAngleGapAccelX = Mathf.Abs(prevAccelAngleX - accelAngleX);
                diffAngleGapAccelY = Mathf.Abs(prevAccelAngleY - accelAngleY);
                diffAngleGapAccelZ = Mathf.Abs(prevAccelAngleZ - accelAngleZ);
                // AccelZ -9.8 ~ 9.8
                if (prevAccelAngleZ != 0)
                {
                    // A previous Z of zero is treated as having no previous packet, which includes
                    // the first packet because the fields start at zero. On the front steps the
                    // sign of the current Z picks the swing direction: top steps count only when Z
                    // is below zero, and bottom and tongue steps only when Z is above zero.
                    if (gameScene.curStep == (int)GameScene.SceneStep.StepFrontTopLeft || gameScene.curStep == (int)GameScene.SceneStep.StepFrontTopRight)
                    {
                        // Horizontal direction only
                        // Records the count as shaking left to right but doesn't count shaking right to left.
                        if (accelAngleZ < 0)
                        {
                            if (diffAngleGapAccelX > response)
                            {
                                flagX = flagX + 1;
                            }
                        }
                    }
                    else if (gameScene.curStep == (int)GameScene.SceneStep.StepFrontBottomLeft || gameScene.curStep == (int)GameScene.SceneStep.StepFrontBottomRight || gameScene.curStep == (int)GameScene.SceneStep.StepTongue)
                    {
                        // Horizontal direction only
                        // Records the count as shaking right to left but doesn't count shaking left to right.
                        if (accelAngleZ > 0)
                        {
                            if (diffAngleGapAccelX > response)
                            {
                                flagX = flagX + 1;
                            }
                        }
                    }
                }

                // The vertical checks require a nonzero previous X and count changes in Y; on the
                // inner and outer steps both signs of X count alike.
                if (prevAccelAngleX != 0)
                {
                    if (gameScene.curStep == (int)GameScene.SceneStep.StepInnerBottom || gameScene.curStep == (int)GameScene.SceneStep.StepInnerTop)
                    {
                        // 수직 방향만
                        if (accelAngleX < 0)
                        {
                            if (diffAngleGapAccelY > response)
                            {
                                flagY = flagY + 1;
                            }
                        }
                        else
                        {
                            if (diffAngleGapAccelY > response)
                            {
                                flagY = flagY + 1;
                            }
                        }
                    }
                    else if (gameScene.curStep == (int)GameScene.SceneStep.StepOuterTop || gameScene.curStep == (int)GameScene.SceneStep.StepOuterBottom)
                    {
                        // 수직 방향만
                        if (accelAngleX < 0)
                        {
                            if (diffAngleGapAccelY > response)
                            {
                                flagY = flagY + 1;
                            }
                        }
                        else
                        {
                            if (diffAngleGapAccelY > response)
                            {
                                flagY = flagY + 1;
                            }
                        }
                    }
                }

                if (prevAccelAngleZ != 0 && diffAngleGapAccelZ > response)
                {
                    flagZ += 1;
                }

                // Each step group reads the counter for its own axis. Reaching one adds a brush
                // count and resets the X and Y counters, so each qualifying packet adds one count.
                // Steps not listed here never add a count.
                if (gameScene.curStep == (int)GameScene.SceneStep.StepFrontTopLeft || gameScene.curStep == (int)GameScene.SceneStep.StepFrontTopRight)
                {
                    if (flagX >= 1)
                    {
                        gameScene.AddBrushCount();
                        flagX = 0;
                        flagY = 0;
                    }
                }
                else if (gameScene.curStep == (int)GameScene.SceneStep.StepFrontBottomLeft || gameScene.curStep == (int)GameScene.SceneStep.StepFrontBottomRight || gameScene.curStep == (int)GameScene.SceneStep.StepTongue)
                {
                    if (flagX >= 1)
                    {
                        gameScene.AddBrushCount();
                        flagX = 0;
                        flagY = 0;
                    }
                }
                else if (gameScene.curStep == (int)GameScene.SceneStep.StepOuterTop || gameScene.curStep == (int)GameScene.SceneStep.StepOuterBottom)
                {
                    if (flagY >= 1)
                    {
                        gameScene.AddBrushCount();
                        flagX = 0;
                        flagY = 0;
                    }
                }
                else if (gameScene.curStep == (int)GameScene.SceneStep.StepInnerTop || gameScene.curStep == (int)GameScene.SceneStep.StepInnerBottom)
                {
                    if (flagY >= 1)
                    {
                        gameScene.AddBrushCount();
                        flagX = 0;
                        flagY = 0;
                    }
                }

                // Stored only after a full packet in the game scene, so packets received in other
                // scenes leave these values untouched.
                prevAccelAngleX = accelAngleX;
                prevAccelAngleY = accelAngleY;
                prevAccelAngleZ = accelAngleZ;
            }
        }
        else if (node["result_type"].Value == "connect")
        {
            Debug.Log("node[result_type].Value == connect");
            // The connection state is recorded whatever scene is active.
            GameManager.Instance.isConnected = true;

            if (SceneManager.Instance.currentSceneName == "GameScene")
            {
                GameScene gameScene = (GameScene)SceneManager.Instance.currentScene;
                // Closes the popup opened by ShowConnectPopup only while it is marked as showing,
                // then clears the mark.
                if (isShowConnectPopup)
                {
                    gameScene.ClosePopup();
                    isShowConnectPopup = false;
                }
            }

        }
        else if (node["result_type"].Value == "disconnect")
        {
            Debug.Log("node[result_type].Value == disconnect");
            // Only the connection state changes here.
            GameManager.Instance.isConnected = false;

            if (SceneManager.Instance.currentSceneName == "GameScene")
            {
                GameScene gameScene = (GameScene)SceneManager.Instance.currentScene;
            }
        }
    }

    /// <summary>
    /// A coroutine started by the caller that asks the player whether to keep waiting for the
    /// device.
    /// </summary>
    public IEnumerator ShowConnectPopup(GameScene gameScene)
    {
        Debug.Log("ShowConnectPopup");

        // Once the game has ended, no popup is shown and isShowConnectPopup keeps its current
        // value.
        if (gameScene.isGameEnd)
        {
            Debug.Log("isGameEnd = True, Skip device error");
            yield break;
        }

        isShowConnectPopup = true;

        // Execution waits here until the message box finishes, and its answer is then read from
        // gameScene.messageBoxResult.
        yield return StartCoroutine(gameScene.MessageBox(GameManager.Instance.languageManager.RawTextDatabase["기기 연결을 기다리는 중입니다..."], MessageBoxType.MB_RETRYCANCEL, "예", "아니요"));

        if (gameScene.messageBoxResult == "retry")
        {
            isShowConnectPopup = false;
            // Called with no name, so it reconnects to GameManager's last device.
            ConnectDevice();
        }
        else
        {
            isShowConnectPopup = false;
            // Marking the game as ended makes later calls return early, before MainScene loads.
            gameScene.isGameEnd = true;
            SceneManager.Instance.LoadLevel("MainScene");
        }
    }
}
