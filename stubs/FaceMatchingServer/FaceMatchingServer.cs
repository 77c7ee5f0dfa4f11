// 置き換え: 顔照合サーバの代わり。127.0.0.1 の HttpListener で、登録者をメモリに持ち、
// バージョン取得・登録者一覧（V5.00 以上は絞込みとページ）・登録/更新・詳細の各電文に応答する。
// 鍵を指定して起動すると、氏名・年齢・性別・備考を CryptgraphyAES が読める形で暗号化して返す。
// 使い方: FaceMatchingServer.exe <port> [version] [key]
namespace FaceMatchingServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Web.Script.Serialization;
    using LibParamInfo;
    using PersonRegist;

    public class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            int version = args.Length > 1 ? int.Parse(args[1]) : 600;
            Server server = new Server(port, version, args.Length > 2 ? args[2] : null);
            server.Start();
            Console.WriteLine("FaceMatchingServer listening on 127.0.0.1:" + port + " version " + version);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Server : IDisposable
    {
        private static readonly string[] EncryptedFields = { "last_name", "first_name", "age", "sex", "remarks" };

        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Dictionary<string, object>> persons = new List<Dictionary<string, object>>();
        private readonly int version;
        private readonly byte[] key;

        public Server(int port, int version, string keySetting)
        {
            this.version = version;
            string key = new JsonUtil().createEncryptKey(keySetting);
            this.key = key == null ? null : Convert.FromBase64String(key);
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            this.listener.Start();
            Thread thread = new Thread(this.Listen);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Listen()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                this.Reply(ctx);
            }
        }

        private void Reply(HttpListenerContext ctx)
        {
            object reply;
            string errorCode = null;
            try
            {
                string body;
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    body = sr.ReadToEnd();
                }
                Dictionary<string, object> req = this.serializer.DeserializeObject(body) as Dictionary<string, object> ?? new Dictionary<string, object>();
                lock (this.persons)
                {
                    reply = this.Handle(ctx.Request.Url.AbsolutePath.TrimStart('/'), req, out errorCode);
                }
            }
            catch (Exception)
            {
                reply = new Dictionary<string, object>();
                errorCode = "E900";
            }
            ctx.Response.AddHeader("X-Status", errorCode == null ? FaceMatchingConst.RES_OK : FaceMatchingConst.RES_NG);
            if (errorCode != null)
            {
                ctx.Response.AddHeader("X-ErrorCode", errorCode);
            }
            byte[] data = Encoding.UTF8.GetBytes(this.serializer.Serialize(reply));
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        private object Handle(string path, Dictionary<string, object> req, out string errorCode)
        {
            errorCode = null;
            Dictionary<string, object> res = new Dictionary<string, object>();
            switch (path)
            {
                case ParameterInfo.KEY2_GET_SERVER_VERSION:
                    res["version"] = this.version.ToString();
                    return res;
                case ParameterInfo.KEY2_GET_REGISTERED_IMG2:
                    return this.List(req);
                case ParameterInfo.KEY2_REGISTER_IMG2:
                    errorCode = this.Register(req);
                    return res;
                case ParameterInfo.KEY2_GET_REGISTERED_DETAIL:
                    Dictionary<string, object> p = this.Find(req["rt_alarm_matching_info_id"] as string);
                    if (p == null)
                    {
                        errorCode = "E003";
                        return res;
                    }
                    foreach (KeyValuePair<string, object> kv in p.Where(kv => kv.Key != "faces"))
                    {
                        res[kv.Key] = this.Output(kv.Key, kv.Value);
                    }
                    res["sect_result"] = ((List<Dictionary<string, object>>)p["faces"]).Select(f => new Dictionary<string, object>
                    {
                        { "rt_alarm_matching_info_id", f["rt_alarm_matching_info_id"] },
                        { "img_id", f["img_id"] }
                    }).ToList();
                    return res;
                default:
                    errorCode = "E001";
                    return res;
            }
        }

        // 登録者一覧（type "2" は登録数のみ）。V5.00 以上は条件で絞り込み、ページ単位で返す
        private object List(Dictionary<string, object> req)
        {
            Dictionary<string, object> res = new Dictionary<string, object>();
            res["data_count"] = this.persons.Count.ToString();
            if ((req["type"] as string) != "1")
            {
                return res;
            }
            IEnumerable<Dictionary<string, object>> list = this.persons;
            if (this.version >= 500)
            {
                RegisteredImgCond cond = new RegisteredImgCond
                {
                    name = req["name"] as string,
                    area_id = Convert.ToInt32(req["area_id"]),
                    expire_date_to = req["expire_date_to"] as string
                };
                list = list.Where(p => cond.IsMatch(new PersonData
                {
                    name = p["first_name"] as string,
                    expireDate = p.ContainsKey("expire_date") ? p["expire_date"] as string : null,
                    areagroup = AreaGroup(p)
                })).ToList();
            }
            res["total_count"] = list.Count().ToString();
            if (this.version >= 500)
            {
                int perPage = Convert.ToInt32(req["count_per_page"]);
                list = list.Skip(Convert.ToInt32(req["page"]) * perPage).Take(perPage);
            }
            string[] fields = { "rt_alarm_matching_info_id", "first_name", "remarks", "category", "expire_date", "delete_type_flg", "areagroup" };
            res["persons"] = list.Select(p => fields.Where(p.ContainsKey).ToDictionary(f => f, f => this.Output(f, p[f]))).ToList();
            return res;
        }

        // 登録・更新。新規の人物に顔画像が無ければ NG（何も登録しない）
        private string Register(Dictionary<string, object> req)
        {
            object[] list = req.ContainsKey("regist_list") ? req["regist_list"] as object[] : null;
            if (list == null)
            {
                return "E001";
            }
            foreach (Dictionary<string, object> p in list)
            {
                if (this.Find(p["rt_alarm_matching_info_id"] as string) == null && !((object[])p["faces"]).Cast<Dictionary<string, object>>().Any(f => f.ContainsKey("img")))
                {
                    return "E002";
                }
            }
            foreach (Dictionary<string, object> p in list)
            {
                Dictionary<string, object> person = this.Find(p["rt_alarm_matching_info_id"] as string);
                List<Dictionary<string, object>> faces = new List<Dictionary<string, object>>();
                foreach (Dictionary<string, object> f in (object[])p["faces"])
                {
                    Dictionary<string, object> kept = person == null ? null : ((List<Dictionary<string, object>>)person["faces"]).FirstOrDefault(k => Equals(k["img_id"], f["img_id"]));
                    faces.Add(f.ContainsKey("img") || kept == null ? f : kept);
                }
                if (person == null)
                {
                    person = new Dictionary<string, object>();
                    this.persons.Add(person);
                }
                foreach (KeyValuePair<string, object> kv in p)
                {
                    person[kv.Key] = kv.Value;
                }
                person["faces"] = faces;
            }
            return null;
        }

        private Dictionary<string, object> Find(string id)
        {
            return this.persons.FirstOrDefault(p => Equals(p["rt_alarm_matching_info_id"], id));
        }

        private static List<int> AreaGroup(Dictionary<string, object> p)
        {
            object[] areas = p.ContainsKey("areagroup") ? p["areagroup"] as object[] : null;
            return areas == null ? new List<int>() : areas.Select(Convert.ToInt32).ToList();
        }

        // 鍵がある場合、暗号化項目を Base64(IV + AES-CBC/PKCS7 暗号文) にする
        private object Output(string field, object value)
        {
            string text = value as string;
            if (this.key == null || text == null || !EncryptedFields.Contains(field))
            {
                return value;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = this.key;
                aes.GenerateIV();
                using (ICryptoTransform enc = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    return Convert.ToBase64String(aes.IV.Concat(enc.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
                }
            }
        }
    }
}
