/*
 * Turns brace-style or key=value text into XmlDocument elements. A driver builds an XmlParser1
 * with a start and end character and registers comment markers. It can also add a child parser for
 * the inner content. Parse normalizes line endings, strips comments, then lets ParseNode split the
 * text into name/value elements appended under a given node. Parse stores the running parser in
 * the static ParentParser, and child parsers reach the document and trim characters only through
 * it, so a child's ParseNode works only during its parent's Parse call. The key=value variant
 * first loads the text as XML and applies the parser to each text-only leaf.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;
using System.Xml.XPath;

namespace ZendaVel.Parse
{
    /// <summary>
    /// A comment marker pair; an end that begins with '\n' makes it a line comment, which
    /// deleteComment treats specially.
    /// </summary>
    class Comment
    {
        ///コメントの開始記号
        public char[] start;
        ///コメントの終了記号
        public char[] end;

        public Comment(string start, string end)
        {
            this.start = start.ToCharArray();
            this.end = end.ToCharArray();
        }
    }

    class XmlParser
    {
        /// <summary>
        ///親子関係がある場合の親パーサーを格納する
        /// </summary>
        protected static XmlParser ParentParser;

        ///半角スペース、改行、タブを除外する
        /// <summary>
        /// 指定した文字配列の要素の内、指定の文字配列の先頭と末尾から連続しているものをすべて除外する処理
        /// </summary>
        public char[] trim = {' ', '\n', '\r', '\t'};

        /// <summary>
        ///\r\nの場合は\nに変更する
        /// </summary>
        public bool trimCRLF = true;

        /// <summary>
        /// When false and no child parser is set, ParseNode stores an element's inner text as its
        /// value instead of parsing it again with the same markers.
        /// </summary>
        public bool haveOwnChild = true;
        /// <summary>
        ///コメントのパラメーター
        /// </summary>
        private List<Comment> comment = null;
        ///子要素のパーサー
        protected XmlParser childParser = null;

        /// <summary>
        /// Example: "body { color: red; }" appends
        /// &lt;body&gt;&lt;color&gt;red&lt;/color&gt;&lt;/body&gt; under the document root, so xml
        /// must already have a root element.
        /// </summary>
        public static XmlDocument XmlFromCSS(XmlDocument xml, string src)
        {
            XmlParser1 parser = new XmlParser1('{', '}');

            parser.AddComent("/*", "*/");
            parser.AddComent("#", "\n");
            parser.AddComent("//", "\n");

            XmlParser1 parserChild = new XmlParser1(':', ';');
            parser.AddChildParser(parserChild);
            return parser.Parse(xml, src);
        }

        public static XmlDocument XmlFromASHTable1(XmlDocument xml, string src)
        {
            XmlParser1 parser = new XmlParser1('=', '\n');
            parser.haveOwnChild = false;

            parser.AddComent("<!--", "-->");
            parser.AddComent("/*", "*/");
            parser.AddComent("#", "\n");
            parser.AddComent("//", "\n");

            src = parser.deleteComment(src);
            // Comments were already stripped from the whole source, and clearing the list stops
            // Parse from stripping again inside each leaf.
            parser.comment = null;  //コメント使わない
            //深さ分再帰して葉を取得
            xml.XmlResolver = null;
            // With XmlResolver cleared, external resources referenced by the text are not
            // resolved; malformed XML makes LoadXml throw XmlException.
            xml.LoadXml(src);
            leafParse(xml, parser, xml.DocumentElement);
            return xml;
        }

        /// <summary>
        /// Walks the tree depth-first and replaces each text-only leaf with parsed elements, e.g.
        /// &lt;a&gt;x=1\ny=2\n&lt;/a&gt; becomes
        /// &lt;a&gt;&lt;x&gt;1&lt;/x&gt;&lt;y&gt;2&lt;/y&gt;&lt;/a&gt;; each pair needs a trailing
        /// newline, since a last pair without one yields no element.
        /// </summary>
        private static void leafParse(XmlDocument xml, XmlParser parser, XmlNode parent)
        {
            XmlNodeList nodes = parent.ChildNodes;
            string src = string.Empty;

            bool aloneText = true;

            for (var i = 0; i < nodes.Count; i++)
            {
                XmlNode node = nodes[i];
                if (node.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }
                if (node.NodeType == XmlNodeType.Text)
                {
                    src += node.InnerText;
                    // A parent is reparsed only when a text node is its last child and no element
                    // child came before it; its text children are concatenated first.
                    if (i == nodes.Count - 1 && aloneText)
                    {
                        // RemoveAll also drops the parent's attributes before the parsed elements
                        // are appended.
                        parent.RemoveAll();
                        parser.Parse(xml, src, parent);
                        return;
                    }
                }
                else
                {
                    aloneText = false;

                    // A child holding exactly one text node is parsed in place; any other child is
                    // descended into.
                    if (node.ChildNodes.Count == 1 && node.FirstChild.NodeType == XmlNodeType.Text)
                    {
                        string nodeSrc = node.InnerText;
                        node.RemoveAll();
                        parser.Parse(xml, nodeSrc, node);
                    }
                    else
                        leafParse(xml, parser, node);
                }
            }
        }

        ///ドキュメントを取得する
        public XmlDocument Parse(XmlDocument xml, string src)
        {
            return Parse(xml, src, xml.DocumentElement);
        }

        ///ドキュメントを取得する
        public XmlDocument Parse(XmlDocument xml, string src, XmlNode startElement)
        {
            //親子関係を持っている場合は登録しておく
            ParentParser = this;
            // Stored so that ParseNode, including a child parser's, can create elements through
            // ParentParser.xml.
            this.xml = xml;

            if (trimCRLF)
            {
                src = src.Replace("\r\n", "\n");
                // Lone \r is converted after \r\n so that a CRLF does not become two newlines.
                src = src.Replace("\r", "\n");
            }
            if (comment != null)
            {
                src = deleteComment(src);
            }
            ParseNode(src, startElement, 0, src.Length);
            return xml;
        }

        ///XmlDocument
        public XmlDocument xml
        {
            get;
            private set;
        }

        public Comment AddComent(string start, string end)
        {
            if (comment == null)
            {
                comment = new List<Comment>(5);
            }
            Comment temp = new Comment(start, end);
            comment.Add(temp);
            return temp;
        }

        public void AddChildParser(XmlParser parser)
        {
            this.childParser = parser;
            // The child shares the same array instance, so later edits to its contents reach both
            // parsers.
            this.childParser.trim = this.trim;
        }

        /// <summary>
        ///文字列からコメントアウトした記述を取り除く
        /// コメントの開始記号と終了記号を判定する関数
        /// </summary>
        private string deleteComment(string src)
        {
            string val = string.Empty;
            //現在のインデックス
            int currntIndex = 0;
            //記述をスキップするかの判定
            int skipIndex = 0;
            while (currntIndex < src.Length)
            {
                //記述をスキップするかの判定
                int subLength = currntIndex - skipIndex;
                //登録したコメント数回ループ
                for (int i = 0; i < comment.Count; i++)
                {
                    //comment[i]にはstartとend文字の記録が格納とされている
                    char[] start = comment[i].start;
                    // A line comment start also counts when it sits exactly at skipIndex, that is
                    // at the beginning or directly after a removed comment, while "a=b//c" keeps
                    // "//c".
                    bool isStart = true;

                    //破線や*の文字多すぎオーバーしたらダメ
                    for (int startIndex = 0; startIndex < start.Length; startIndex++)
                    {
                        if (currntIndex + startIndex >= src.Length ||
                         src[currntIndex + startIndex] != start[startIndex])
                        {
                            isStart = false;
                            break;
                        }
                    }
                    //行コメント(#, //)は行頭か空白の後だけ: 値の中の#や//は残す
                    if (isStart == false || comment[i].end[0] == '\n' && currntIndex > skipIndex && !char.IsWhiteSpace(src[currntIndex - 1]))
                    {
                        continue;
                    }

                    char[] end = comment[i].end;

                    //スタートインデックスを進める
                    currntIndex += start.Length;
                    //終わりの文字列を判定するときに使用するインデックス
                    int endIndex = 0;

                    // On a mismatch after a partial match, currntIndex steps back so the search
                    // resumes one character after where that partial match began.
                    for (; currntIndex < src.Length; currntIndex++)
                    {
                        if (src[currntIndex] == end[endIndex])
                        {
                            endIndex++;

                            //チェック終了していないなら続ける
                            if (end.Length != endIndex) continue;

                            //ここまでコメントとして判定されているので、コメント前の文を追加
                            val += src.Substring(skipIndex, subLength);
                            //スキップ部分判定を更新(行コメントの改行は残す)
                            skipIndex = currntIndex + (end[0] == '\n' ? 0 : 1);
                            //終了記号の次から、先頭のコメントからやり直す
                            i = comment.Count;
                            break;
                        }
                        currntIndex -= endIndex;
                        endIndex = 0;
                    }

                    //突然移さないために
                    if (currntIndex >= src.Length)
                    {
                        // An unclosed comment runs the search to the end of src, so the scan stops
                        // and the tail appended below keeps that comment text unchanged.
                        break;
                    }
                }


                // After a block comment this steps past its last end character; after a line
                // comment it steps past the newline, which skipIndex still keeps.
                currntIndex++;
            }
            //対応する文別が見つからなかった時点で
            //残りをそのままつなげる
            if (skipIndex < src.Length)
            {
                int subLength = src.Length - skipIndex;
                val += src.Substring(skipIndex, subLength);

            }

            return val;
        }

        public string trimElement(string element)
        {
            return element.Trim(trim);
        }

        /// <summary>
        /// The base implementation finds nothing, and returning false makes a caller store the
        /// content as plain text.
        /// </summary>
        virtual public bool ParseNode(string src, XmlNode currentNode, int startIndex, int length)
        {
            return false;
        }
    }

    /// <summary>
    /// Reads text as name, start character, content, end character, repeated for sibling elements.
    /// </summary>
    class XmlParser1:XmlParser
    {
        char start;
        char end;
        public XmlParser1(char start,char end)
        {
            this.start = start;
            this.end = end;
        }
        public override bool ParseNode(string src, XmlNode currentNode, int startIndex, int length)
        {
            // Content ends at the first end character after the start, so it cannot itself contain
            // that character.
            int nodeStart = src.IndexOf(start, startIndex, length);
            if (nodeStart < 0)
            {
                return false;
            }
            int nodeEnd = src.IndexOf(end, nodeStart, length - (nodeStart - startIndex));
            if (nodeEnd < 0)
            {
                return false;
            }

            //src(文字情報)においてstartIndexから_startElementIndexまでの文字情報を返して
            //深さ情報を除去しているだけ
            string element = src.Substring(startIndex, nodeStart - startIndex);
            // The name is the trimmed text between the previous element's end and this start, and
            // CreateElement throws XmlException if it is empty or not a valid XML name.
            element = ParentParser.trimElement(element);
            XmlElement newNode = ParentParser.xml.CreateElement(element);//SubString前半部分のNOde作成
            currentNode.AppendChild(newNode);

            //--------------------------------コンテンツの取得--------------------------------------------------
            int innerLength = nodeEnd - (nodeStart + 1);
            // For "a{b}", nodeStart 1 and nodeEnd 3 give innerLength 1, the single character b.
            bool innerData = false;
            if (childParser != null)
            {
                innerData = childParser.ParseNode(src, newNode, nodeStart + 1, innerLength);
            }
            else if (haveOwnChild)
            {
                innerData = ParseNode(src, newNode, nodeStart + 1, innerLength);
            }

            // False means the content had no complete start/end pair, so the trimmed content
            // becomes the element's text.
            if (!innerData)
            {
                string value = src.Substring(nodeStart + 1, innerLength);
                value = ParentParser.trimElement(value);
                newNode.InnerText = value;
            }
            //-----------------------------------------------------------------------------------------------------

            int nextLength = startIndex + length - (nodeEnd + 1);
            // nextLength is what remains of the original window after the end character, so
            // siblings are parsed from there; the result is ignored because this element already
            // succeeded.
            ParseNode(src, currentNode, nodeEnd + 1, nextLength);
            return true;
        }
    }
}
