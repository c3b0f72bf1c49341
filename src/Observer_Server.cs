using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;


//이동하는 객체에 대한 상세 정보
public struct ison_t
{
    public int id { get; set; } //검출된 객체의 고유 인식번호
    public int posx{ get; set; } //가로축 픽셀 좌표
    public int posy { get; set; } //세로축 픽셀 좌표
    public int posw { get; set; } //가로축 픽셀 너비
    public int posh { get; set; } //세로축 픽셀 높이
    public int time { get; set; } //인식시간(ms)
    public int cls { get; set; } //객체 클래스
    public int camera { get; set; }//검출 카메라 번호
    public Vector3 target_position { get; set; }
};
/// <summary>
/// Runs two background threads: one pulls detection packets from a local detector, the other
/// streams raw rendered frames to a local client. Unity objects are touched only on the main
/// thread; the threads set plain state ints instead.
/// </summary>
public class Observer_Server : MonoBehaviour
{
    Thread thread;
    TcpListener image_listener;

    //패킷 수신 포트 번호
    public int portnumber = 1234;
    public bool runflag = true;

    //화면영상을 시뮬 서버로 전송하는 프로세스
    //목표 PC에서는 구현필요없음
    public Ray_manger raymanager;    

    public Camera main_camera;
    public RenderTexture main_camera_rt;
    int resWidth;
    int resHeight;
    public byte[] image_buff;

    public GameObject updata_signal_object;
    private int updata_signal_object_state = 0;
    public GameObject updata_v_signal_object;
    private int updata_v_signal_object_state = 0;
    public GameObject updata_o_signal_object;
    private int updata_o_signal_object_state = 0;

    /// <summary>
    /// Acts as a client to port 9999 and sends a greeting first. The listener on portnumber is
    /// started but never accepted on; it is stopped when the loop ends.
    /// </summary>
    void Run(){
        var listener = new TcpListener(IPAddress.Parse("127.0.0.1"), portnumber);
        listener.Start();

        Byte[] bytes = new Byte[1024];
        Byte[] data = Encoding.UTF8.GetBytes("DORBELIX(ISON3D)");
        while (runflag)
        {
            TcpClient client = null;
            try
            {
                if(updata_signal_object){
                    updata_signal_object_state = 0;
                }

                // Connection failures raise SocketException, which is caught below, so the loop
                // retries at once with no delay.
                client = new TcpClient("127.0.0.1", 9999);
                if(client.Connected){
                    NetworkStream stream = client.GetStream();

                    stream.Write(data, 0, data.Length);
                    int bytesread = 0;
                    int held = 0;
                    //패킷 수신 대기 및 처리
                    while (runflag&&(bytesread = stream.Read(bytes, held, bytes.Length - held)) > 0)
                    {
                        bytesread += held;
                        if(bytesread >= 36){
                            if(updata_o_signal_object){
                                updata_o_signal_object_state = 1;
                            }
                        }
                        else{
                                if(updata_o_signal_object){
                                    updata_o_signal_object_state = 0;
                                }
                        }

                        if(updata_signal_object){
                            updata_signal_object_state = 1;
                        }

                        // Packet layout: an int count, then 32-byte records of eight little-endian
                        // ints. One read may hold several packets; the bytes of an unfinished one
                        // are kept at the front of bytes for the next read. A count that bytes can't
                        // hold is cut to the records read. Example: 68 bytes hold 2 records at most.
                        int start = 0;
                        while(bytesread - start >= 4){
                            int count = BitConverter.ToInt32(bytes, start);
                            int gap = start + 4;
                            int available = (bytesread - gap) / 32;
                            if(count > available && count <= (bytes.Length - 4) / 32){
                                break;
                            }
                            start = (count < 0 || count > available) ? bytesread : gap + count * 32;
                            if(count > available){
                                count = available;
                            }
                            for (int ii = 0; ii < count; ii++)
                            {
                                int id = BitConverter.ToInt32(bytes, (ii * 32) + gap); //고유 인식번호
                                int posx = BitConverter.ToInt32(bytes, (ii * 32) + 4 + gap); //X좌표
                                int posy = BitConverter.ToInt32(bytes, (ii * 32) + 8 + gap); //Y좌표
                                int posw = BitConverter.ToInt32(bytes, (ii * 32) + 12 + gap); //W(폭)
                                int posh = BitConverter.ToInt32(bytes, (ii * 32) + 16 + gap); //H(높이)
                                int time = BitConverter.ToInt32(bytes, (ii * 32) + 20 + gap); //검출 시간
                                int cls = BitConverter.ToInt32(bytes, (ii * 32) + 24 + gap); //객체 클래스
                                int camera = BitConverter.ToInt32(bytes, (ii * 32) + 28 + gap); //검출 카메라 번호

                                // Single producer ring buffer; head only grows. If Update falls
                                // more than buffer_size records behind, older records are
                                // overwritten.
                                if(raymanager){
                                    uint curr = raymanager.queue_head % raymanager.buffer_size;
                                    raymanager.queue_buffer[curr].id = id;
                                    raymanager.queue_buffer[curr].posx = posx;
                                    raymanager.queue_buffer[curr].posy = posy;
                                    raymanager.queue_buffer[curr].posw = posw;
                                    raymanager.queue_buffer[curr].posh = posh;
                                    raymanager.queue_buffer[curr].time = time;    
                                    raymanager.queue_buffer[curr].cls = cls;       
                                    raymanager.queue_buffer[curr].camera = camera;                                 
                                    raymanager.queue_head += 1;
                                }
                            }
                        }
                        held = bytesread - start;
                        Buffer.BlockCopy(bytes, start, bytes, 0, held);
                    }
                    //패킷 수신 대기 및 처리 끝
                    stream.Close();
                    client.Close();
                }
            }
            catch (Exception e) when (e is SocketException || e is System.IO.IOException)
            {
                if(client != null){
                    client.Close();
                }
            }
        }
        listener.Stop();
    }

    /// <summary>
    /// Waits on port 1235 for a client. After any first message it writes the latest frame about
    /// every 33 ms until a write fails.
    /// </summary>
    void ImageRun(){
        var listener = new TcpListener(IPAddress.Parse("127.0.0.1"), 1235);
        image_listener = listener;
        listener.Start();
        while (runflag)
        {
            TcpClient client = null;
            NetworkStream stream = null;

            if(updata_v_signal_object){
                updata_v_signal_object_state = 0;
            }
            
            try{
                // Quit stops the listener, which ends a wait here.
                client = listener.AcceptTcpClient();
            }
            catch(Exception){
                continue;
            }
            stream = client.GetStream();
            stream.WriteTimeout = 1000;

            Byte[] data = new Byte[1024];
            int readcount = 0;
            try{
                readcount = stream.Read(data);
            }
            catch(Exception){
                // A client that resets before its first message is closed like one that sent none.
            }
            if(readcount > 0){                
                if(updata_v_signal_object){
                    updata_v_signal_object_state = 1;
                }  
                while(runflag&&stream.CanWrite){
                    if(image_buff != null){
                        try{
                            // image_buff is replaced from the main thread each frame, so this
                            // reads whichever array reference is current.
                            stream.Write(image_buff, 0, image_buff.Length);     
                        }       
                        catch(Exception){
                            break;
                        }      
                    }
                    Thread.Sleep(33);
                }
            }           
            
            stream.Close();
            client.Close();
        }
        listener.Stop();
    }

    /// <summary>
    /// Both threads go into one field, so only the second thread is kept for Abort at quit; the
    /// image thread ends when quit stops its listener.
    /// </summary>
    void Start(){
        main_camera_rt = main_camera.targetTexture;

        thread = new Thread(new ThreadStart(ImageRun));
        thread.Start();
        
        thread = new Thread(new ThreadStart(Run));
        thread.Start();
    }

    void LateUpdate()
    {
        GetImage();     
    }

    /// <summary>
    /// Copies the render target into a 1920x1080 RGB24 texture, so each frame is 1920*1080*3 =
    /// 6,220,800 bytes. The read rect follows the render texture's size, not the texture's.
    /// </summary>
    void GetImage()
    {
        if(main_camera != null){
            Texture2D snap = new Texture2D(1920,1080, TextureFormat.RGB24, false);
            RenderTexture.active = main_camera_rt;
            snap.ReadPixels(new Rect(0, 0, main_camera_rt.width, main_camera_rt.height), 0,0);
            snap.Apply();
            image_buff = snap.GetRawTextureData();
            Destroy(snap);                                                                 
        }
    }

    void OnApplicationQuit(){
        if(thread != null){
            runflag = false;
            image_listener?.Stop();
            thread.Abort();
        }
    }

    /// <summary>
    /// Moves the indicator objects up (y 1.5) or down (y -1.5) to show connection, video and
    /// object-packet state; the state ints are set by the threads.
    /// </summary>
    void Update()
    {
        if(updata_signal_object){
            if(updata_signal_object_state == 0){
                updata_signal_object.transform.position = new Vector3(0.0f,-1.5f,19.0f);
            }
            if(updata_signal_object_state == 1){
                updata_signal_object.transform.position = new Vector3(0.0f,1.5f,19.0f);
            }
        }
        if(updata_v_signal_object){
            if(updata_v_signal_object_state == 0){
                updata_v_signal_object.transform.position = new Vector3(2.0f,-1.5f,19.0f);
            }
            if(updata_v_signal_object_state == 1){
                updata_v_signal_object.transform.position = new Vector3(2.0f,1.5f,19.0f);
            }
        }
        if(updata_o_signal_object){
            if(updata_o_signal_object_state == 0){
                updata_o_signal_object.transform.position = new Vector3(4.0f,-1.5f,19.0f);
            }
            if(updata_o_signal_object_state == 1){
                updata_o_signal_object.transform.position = new Vector3(4.0f,1.5f,19.0f);
            }
        }
    }
}
