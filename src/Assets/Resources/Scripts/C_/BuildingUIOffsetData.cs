/*
 * Lazily builds, on first access to Instance, a dictionary from a JSON resource that maps each
 * top-level key to a UIParam holding UI offsets and a list of fire effects. Load runs in the
 * private constructor, so later reads of Instance return the data parsed the first time.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingUIOffsetData {
    public class UIParam {
        public class FireParam {
            public GameObject Prefab;
            public Vector3 LocalPosition;
            public Vector3 Scale;
            public bool ToBeDestroyed;
        }

        public Vector3 ReinforceInfoOffset;
        public Vector3 InspectionCircleOffset;
        public Vector3 RoofInfoOffset;
        public Vector3 AshOffset;

        public List<FireParam> FireList = new List<FireParam>();
    }

    static BuildingUIOffsetData instance_;
    public Dictionary<string, UIParam> OffsetDictionary = new Dictionary<string, UIParam>();

    BuildingUIOffsetData() {
        Load();
    }

    public static BuildingUIOffsetData Instance {
        get {
            if(instance_ == null) {
                instance_ = new BuildingUIOffsetData();
            }

            return instance_;
        }
    }

    void Load() {
        string text = JSONSerializer.LoadJSONFile("BuildingOffsetData");
        JSONObject obj = JSONObject.Create(text, -2, false, false);

        for (int i = 0; i < obj.Count; ++i) {
            UIParam param = new UIParam();

            // Inspection is optional; when it is absent InspectionCircleOffset stays at
            // Vector3.zero. Every offset read here keeps z at 0.
            if (obj[i].HasField("Inspection"))
            {
                JSONObject inspection = obj[i]["Inspection"];
                param.InspectionCircleOffset = new Vector3(
                    inspection["X"].f,
                    inspection["Y"].f,
                    0);
            }

            JSONObject info = obj[i]["Reinforce"];
            param.ReinforceInfoOffset = new Vector3(
                info["X"].f,
                info["Y"].f,
                0);

            JSONObject roof = obj[i]["Roof"];
            param.RoofInfoOffset = new Vector3(
                roof["X"].f,
                roof["Y"].f,
                0);

            JSONObject ash = obj[i]["Ash"];
            param.AshOffset = new Vector3(
                ash["X"].f,
                ash["Y"].f,
                0);

            // Dictionary.Add throws on a repeated key. The entry goes in before its fires are
            // parsed, and the FireList filled below still appears because the stored UIParam is
            // that same object.
            OffsetDictionary.Add(obj.keys[i], param);

            if (obj[i].HasField("FireList")) {
                JSONObject jFireList = obj[i]["FireList"];
                for (int j = 0; j < jFireList.Count; ++j) {
                    UIParam.FireParam fireParam = new UIParam.FireParam();
                    // Prefab names are looked up under Prefab/Disaster/Fire/ in Resources.
                    fireParam.Prefab = Resources.Load<GameObject>("Prefab/Disaster/Fire/" + jFireList[j]["Prefab"].str);
                    fireParam.LocalPosition = JSONSerializer.LoadPosition(jFireList[j]);
                    fireParam.Scale = JSONSerializer.LoadScale(jFireList[j]);
                    // An absent ToBeDestroyed field counts as true; only an explicit false field
                    // gives false.
                    fireParam.ToBeDestroyed = !jFireList[j].HasField("ToBeDestroyed") || jFireList[j]["ToBeDestroyed"].b;
                    param.FireList.Add(fireParam);
                }
            }
        }
    }
}
