/*
 * Keeps an array of rectangles and writes it as text to a trace file in the work folder. The first
 * Save in the process overwrites the file and later saves from any instance append to it, because
 * the first-write flag is static.
 */
using System.Drawing;
using System.IO;
using System.Text;
using CALDAZA;

namespace MPI
{
    /// <summary>
    /// 矩形配列管理クラス
    /// </summary>
    public class ClassRectangle
    {
        private static readonly string cnstrFilenameTrace = mdiMPI.GetMPIWorkPath() + "TestRect.txt";
        /// <summary>
        /// Shared by all instances and cleared after the first Save, so only that call truncates
        /// the file.
        /// </summary>
        private static bool m_bInit = true;		//初回書き込みフラグ

        public Rectangle[] m_rectData = new Rectangle[0];
        public ClassRectangle(int nRectSize)
        {
            //--------------------------------------------------
            // 領域を生成し、初期化も行う
            //--------------------------------------------------
            m_rectData = new Rectangle[nRectSize];
            for (int nIdx = 0; nIdx < m_rectData.Length; nIdx++)
            {
                m_rectData[nIdx] = new Rectangle();
            }
        }

        public ClassRectangle(Rectangle[] rectData)
        {
            // The caller's array is stored by reference, so later changes through either side are
            // visible to both.
            m_rectData = rectData;
        }

        //===========================================================
        /// <summary>
        /// 保存        
        /// </summary>
        //===========================================================
        public bool Save(string strInfo = null)
        {
            //文字行構築
            StringBuilder sb = new StringBuilder();
            // A null header still adds an empty line.
            sb.AppendLine(strInfo);

            for (int nIdx = 0; nIdx < m_rectData.Length; nIdx++)
            {
                // Each rectangle goes on its own CRLF line, written with its default text form.
                sb.AppendFormat("{0}\r\n", m_rectData[nIdx]);
            }

            if (m_bInit)
            {
                File.WriteAllText(cnstrFilenameTrace, sb.ToString(), Encoding.Default);     //第一回目
            }
            else
            {
                File.AppendAllText(cnstrFilenameTrace, sb.ToString(), Encoding.Default);    //第二回目以降
            }
            m_bInit = false;

            // File errors are thrown as exceptions rather than returned as false.
            return true;
        }
    }
}
