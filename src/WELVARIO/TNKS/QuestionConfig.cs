using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.TNKS
{
    // Dữ liệu từ JSON
    [Serializable]
    public class QuestionContainerJson
    {
        /// <summary>
        /// final holds one result text per option position; indexGate values index into it.
        /// </summary>
        public List<QuestionJson> data; // Danh sách các câu hỏi
        public string[] final;
    }

    [Serializable]
    public class QuestionJson
    {
        /// <summary>
        /// q is the question text and a its answer texts, in option order.
        /// </summary>
        public string q; // Nội dung câu hỏi
        public string[] a;
    }
}
