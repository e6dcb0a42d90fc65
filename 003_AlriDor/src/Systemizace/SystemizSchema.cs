/*
 * Builds a positioned schema of boxes and connector lines from a tree returned by
 * SystemizacePodniku. The constructor does all the work. It loads the tree, keeps only the subtree
 * under the node matching id_pracmista at the configured level, may drop nodes of typ_polozky 4,
 * and stores per-node counts in each node's Data. It then wraps every node in a hidden
 * SystemSchemaChlivek, computes height corrections and lays the boxes out level by level, creating
 * one SystemSchemaCara per box as it goes. CreateChildControls runs later: it adds a header,
 * shifts everything right if any box lies left of zero, and adds the boxes and lines as child
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI.WebControls;

using System.Web;
using System.Web.UI;


using AlriDor;
using AlriDor.Prava;
using AlriDor.Data;

namespace AlriDor.Systemizace
{
    
    /* globalni public/statiké promìnné zde jsou pøístupné ve všech tøídách v tomto souboru !! */
    public class SystemizSchema : Panel
    {
        /// <summary>
        /// These statics are shared by all instances. Page width in pixels: its half, 325, is the
        /// centre on which levels 1 and 2 are laid out, and the header panel gets this width.
        /// </summary>
        private static int _stranka_sirka = 650;
        /// <summary>
        /// Gap between vertically stacked boxes, and between a parent's bottom edge and its first
        /// child row.
        /// </summary>
        private static int _vertical_spacing = 30;
        /// <summary>
        /// Gap between boxes placed side by side on levels 1 and 2.
        /// </summary>
        private static int _horizontal_spacing = 36;

        /// <summary>
        /// Indent of each deeper-level box from its parent's Left, and the extra horizontal step
        /// per sublevel beyond two on level 2.
        /// </summary>
        private static int _odsazeni = 8;
        /// <summary>
        /// Left margin the leftmost box gets after _posunNaStranku shifts everything.
        /// </summary>
        private static int _left_border = 20;
        private static int _top_border = 10;
        /// <summary>
        /// Header height; level 1 starts this far plus _top_border below the top.
        /// </summary>
        private static int _stranka_vyska_hlavicky = 30;

        /// <summary>
        /// Holds every box created, including the hidden holder used as the root's parent, in
        /// creation order; CreateChildControls adds them in this order.
        /// </summary>
        private List<SystemSchemaChlivek> _chlivky;
        private List<SystemSchemaCara> _cary;
        private StrSystemSchemaParam _parChlivku;
        private int _chlivek_sirka = 320;

        /// <summary>
        /// Box height, 17 pixels per row in _parChlivku.Radky (e.g. 4 rows give 68). It is
        /// recomputed on every read.
        /// </summary>
        private int _chlivek_vyska
        {
            get 
            {
                if (_parChlivku.Radky.Count == 0) {
                    return 0;
                } else {
                    return Convert.ToInt32(_parChlivku.Radky.Count * 17);
                }
            }
        }

        /// <summary>
        /// Boxes per level-2 row before wrapping, overwritten from PrvkuNa2urovni in the
        /// constructor. A value of 0 makes the modulo in _zpracujUroven throw DivideByZeroException
        /// once level 2 has boxes.
        /// </summary>
        private int _chlivku_v_rade = 20;

        /* konstruktor nového okénka */
        public SystemizSchema(int strom, int idVychozihoPM, int id_pracmista, DateTime datum, StrSystemSchemaParam param)
        {
            // The width and per-row count are copied into fields before building because the
            // layout reads them from there. param is kept by reference and is modified later by
            // _NVNodeToNodechlivek.
            _chlivky = new List<SystemSchemaChlivek>();
            _cary = new List<SystemSchemaCara>();
            _parChlivku = param;
            _chlivek_sirka = param.SirkaChlivku;
            _parChlivku.SirkaChlivku = _chlivek_sirka;
            _chlivku_v_rade = _parChlivku.PrvkuNa2urovni;

            _vytvorSchema(strom, idVychozihoPM, id_pracmista, datum);
            this.EnableTheming = false;
        }

        /* metoda pro získání dat ze stromu a naplnìní panelu chlíveèky a èarami */
        private void _vytvorSchema(int strom, int idVychozihoPM, int id_pracmista, DateTime datum)
        {
            // The steps run in a fixed order: load, narrow to the subtree, prune, annotate counts,
            // build boxes, compute height corrections, lay out. Each later step reads what the
            // earlier ones stored.
            StavStromu stav = new StavStromu();
            NVTree data = null;

            SystemizacePodniku systPodniku = new SystemizacePodniku();
            
            // The rights type decides which loading overload is used; only the SYSTEMIZACE one
            // also takes idVychozihoPM.
            if (Globals.RadkovePrava.TypPrav == RadpravaTyp.SYSTEMIZACE) 
            {
                data = systPodniku.SystemizaceStrom(strom, idVychozihoPM, datum, stav);
            } 
            else 
            {
                data = systPodniku.SystemizaceStrom(strom, datum, stav);
            }

            // With no tree the schema stays empty: no boxes or lines are created, and
            // CreateChildControls adds only the header.
            if (data == null) {
                return;
            }
            short level = 0;
            // Replaces the tree with one whose single root is the node found by _mistoVeStromu.
            // level starts at 0 for the top list.
            data = _podrizene_k_mistu(data, id_pracmista, _parChlivku, ref level);

            // Nodes of typ_polozky 4 are removed at every depth unless the Zakaznik check matches.
            if (!Zakaznik.IsCurrent("JALRALIX")) {
                _orezani_stromu(data.Nodes);
            }

            int levelu = 1;
            _orez_uroven(data.Nodes, ref levelu);
            // Must run before layout, which reads SubLevelsCount and PodrizenychCount from each
            // node's Data.
            _dalsi_data_strom(data.Nodes);
            // The first box built from the root only serves as a hidden holder. The next call
            // gives it a Child list holding a second box for the same root, and that second box
            // becomes the single level-1 box. The holder itself is never positioned or made
            // visible.
            NodeChlivek parent = _NVNodeToNodechlivek(data.Nodes, _parChlivku)[0];
            parent = _NVNodeToNodechlivek(data.Nodes, parent, _parChlivku);
            // Corrections are summed bottom-up before layout because _zpracujUroven adds
            // KorekceVyskyPodrizenych to its vertical steps.
            this._spoctiKorekceVyskyPodrizenych(parent);
            // Layout starts at level 1 with the holder as parent; _zpracujUroven sets offset to
            // (0,0) there regardless of the value passed.
            _zpracujUroven(parent, parent.Child, 1, new Point(0, 0));
        }


        /* Metoda prochazi strom a zjistuje korekce vysky podrizenych prvku */
        private int _spoctiKorekceVyskyPodrizenych(NodeChlivek nodeChlivek)
        {
            // Adds each child's own KorekceVysky plus the subtree correction of every child except
            // the last, stores the total on the node and returns it. Example: children A (5,
            // subtree 10) and B (3, subtree 7) give 10 + 5 + 3 = 18. A leaf gets 0.
            int suma = 0;
            for (int i = 0; i < nodeChlivek.Child.Count; i++) {
                int vyska = (int)nodeChlivek.Child[i].Chlivek.KorekceVysky.Value;
                int pod_korekce = this._spoctiKorekceVyskyPodrizenych(nodeChlivek.Child[i]);

                /* pricitame vetsi vysku chlivku */
                if (i < nodeChlivek.Child.Count - 1) {
                    suma = suma + pod_korekce;
                }
                suma = suma + vyska;
            }

            nodeChlivek.Chlivek.KorekceVyskyPodrizenych = new Unit(suma);
            return suma;
        }

        /// <summary>
        /// Builds a box tree mirroring list: every NVNode gets a new box, and recursion gives each
        /// box a Child list for that node's children. Pairing list[i] with nodesChlivek[i] relies
        /// on the list overload keeping node order. Any previous Child list of parent is replaced.
        /// </summary>
        private NodeChlivek _NVNodeToNodechlivek(List<NVNode> list, NodeChlivek parent, StrSystemSchemaParam _parChlivku)
        {
            List<NodeChlivek> nodesChlivek = this._NVNodeToNodechlivek(list, _parChlivku);
            parent.Child = new List<NodeChlivek>();
            for (int i = 0; i < nodesChlivek.Count; i++) {
                NodeChlivek nodeChlivek = this._NVNodeToNodechlivek(list[i].Children, nodesChlivek[i], _parChlivku);
                parent.Child.Add(nodeChlivek);
            }
            return parent;
        }

        /// <summary>
        /// Raises levelu by the number of levels below node. A leaf leaves it unchanged, and a node
        /// whose children are all leaves adds 1. A node with one child that has only leaf children
        /// adds 2: levelu goes from 0 to 1, the child call lifts initLevelu to 2, and that becomes
        /// the maximum.
        /// </summary>
        private void poc_podriz_levelu(NVNode node, ref int levelu)
        {
            if (node.Children.Count == 0) {
                return;
            }
            levelu++;
            int initLevelu = levelu;
            int maxLevelu = 0;
            for (int i = 0; i < node.Children.Count; i++) {
                if (node.Children[i].Children.Count > 0) {
                    poc_podriz_levelu(node.Children[i], ref initLevelu);
                    if (initLevelu > maxLevelu) {
                        maxLevelu = initLevelu;
                    }
                }
            }
            if (levelu < maxLevelu) {
                levelu = maxLevelu;
            }
        }

        private void _orez_uroven(List<NVNode> data, ref int uroven)
        {
        }

        /// <summary>
        /// For every node at every depth, stores in its Data the SubLevelsCount (levels below it,
        /// from poc_podriz_levelu starting at 0) and the PodrizenychCount (all descendants, from
        /// _pocet_podrizenych).
        /// </summary>
        private void _dalsi_data_strom(List<NVNode> nodes)
        {

            for (int i = 0; i < nodes.Count; i++) {
                int levelu = 0;
                poc_podriz_levelu(nodes[i], ref levelu);
                nodes[i].Data["SubLevelsCount"] = levelu;

                if (nodes[i].Children.Count > 0) {
                    _dalsi_data_strom(nodes[i].Children);
                }

                int pocet_podrizenych = this._pocet_podrizenych(nodes[i]);
                nodes[i].Data["PodrizenychCount"] = pocet_podrizenych;
                
            }
        }

        private void _orezani_stromu(List<NVNode> data)
        {
            //odstranim vsechny polozky typu 4 z vytvoreneho seznamu polozek
            List<NVNode> odeber_uzly = new List<NVNode>();
            // Matches are collected first and removed afterwards, because removing from a List
            // inside its own foreach would throw InvalidOperationException.
            foreach (NVNode node in data) {
                if (node.Data["typ_polozky"].ToString() == "4") {
                    odeber_uzly.Add(node);
                }
            }
            while (odeber_uzly.Count > 0)
            {
                data.Remove(odeber_uzly[0]);
                odeber_uzly.Remove(odeber_uzly[0]);
            }

            // Only surviving nodes are descended into, so a removed node takes its whole subtree
            // with it.
            foreach (NVNode node in data) {
                _orezani_stromu(node.Children);
            }
        }

        /* metoda pro výbìr prvku grafu aktuálního pracovištì */
        private NVTree _podrizene_k_mistu(NVTree data, int id_pracmista, StrSystemSchemaParam param, ref short level)
        {
            // The found node becomes the only root, with its subtree still attached.
            NVTree res = new NVTree();
            NVNode podriz = _mistoVeStromu(data.Nodes, id_pracmista, _parChlivku, ref level);
            res.Nodes.Add(podriz);
            return res;
        }

        /* rekurzivni metoda pro výbìr prvku grafu aktuálního pracovištì */
        private NVNode _mistoVeStromu(List<NVNode> data, int id_pracmista, StrSystemSchemaParam param, ref short level)
        {
            // Depth-first search for the first node with typ_polozky 1, id_pracmist equal to
            // id_pracmista, and depth equal to _parChlivku.PracmistUroven. level is raised before
            // a descent and restored after it, so it equals the depth of the current list (top
            // list = 0). A node whose id_pracmist is null is skipped together with its children.
            // Returns null when nothing matches.
            foreach (NVNode node in data) {
                object id_pm = node.Data["id_pracmist"];
                if (id_pm != null) {
                    if (node.Data["typ_polozky"].ToString() == "1" && id_pm.ToString() == id_pracmista.ToString() && level == _parChlivku.PracmistUroven) {
                        return node;
                    } else {
                        if (node.Children.Count > 0) {
                            level++;
                            NVNode subNode = _mistoVeStromu(node.Children, id_pracmista, param, ref level);
                            level--;
                            if (subNode != null) {
                                return subNode;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps each node of one list in a new hidden box. The same param object is rewritten with
        /// each node's id_pracmist and typ_polozky just before that node's box is constructed, so
        /// afterwards it holds the last node's values. Every box is also appended to _chlivky.
        /// </summary>
        private List<NodeChlivek> _NVNodeToNodechlivek(List<NVNode> nodes, StrSystemSchemaParam param)
        {
            StrSystemSchemaParam _parChlivku = param;
            List<NodeChlivek> list = new List<NodeChlivek>();
            foreach (NVNode node in nodes) {
                NodeChlivek tmpNode = new NodeChlivek();
                _parChlivku.IdPracmista = Convert.ToInt32(node.Data["id_pracmist"]);
                _parChlivku.Typ = Convert.ToInt16(node.Data["typ_polozky"]);
                tmpNode.Chlivek = new SystemSchemaChlivek(_parChlivku);
                tmpNode.Chlivek.Visible = false;
                tmpNode.Node = node;
                list.Add(tmpNode);
                _chlivky.Add(tmpNode.Chlivek);
            }

            return list;
        }

        

        /// <summary>
        /// Places the boxes of one level under parent, creates a line to each, and recurses into a
        /// box's children right after placing it, so a subtree is finished before its next sibling
        /// is placed. Level 1 runs left to right, level 2 runs left to right and wraps after
        /// _chlivku_v_rade boxes, and deeper levels stack downwards.
        /// </summary>
        private void _zpracujUroven(NodeChlivek parent, List<NodeChlivek> data, int uroven, Point offset)
        {

            List<int> podrizenych = new List<int>();
            Point start, matrix;
            start = matrix = new Point();
            // offset is a copy, so these changes stay inside this call. Level 1 uses the origin,
            // and deeper levels start just below the parent box (parent Top + box height).
            if (uroven == 1) {
                offset.X = 0;
                offset.Y = 0;
                
            } else {
                offset.X = (int)parent.Chlivek.Left.Value;
                offset.Y = (int)parent.Chlivek.Top.Value;
                offset.Y = offset.Y + _chlivek_vyska;
            }
            // Only level 2 uses these counts, to size the wrap height.
            if (uroven > 1) {
                for (int i = 0; i < data.Count; i++) {
                    podrizenych.Add(_pocet_podrizenych(data[i].Node));
                }
            }

            /* pocet potomku */
            int podrizenych2 = 0, max_y = 0, max_korekce = 0; ;
            Point last = new Point();
            start = _getStartPoint(data.Count, uroven, offset);
            matrix = start;
            for (int i = 0; i < data.Count; i++) {
                data[i].Chlivek.Left = matrix.X;
                data[i].Chlivek.Top = matrix.Y;
                data[i].Chlivek.Visible = true;

                /* posun o vertikalnich - ve 1. urovni je posun horizontalni */
                if (uroven == 1) {
                    // Level 1 steps right by one box width plus _horizontal_spacing.
                    matrix.X = matrix.X + _chlivek_sirka + _horizontal_spacing;
                } else if (uroven == 2) {
                    // podrizenych2 and max_korekce track the largest count and the largest
                    // combined height correction in the current level-2 row; both are reset at
                    // each wrap.
                    if (podrizenych[i] > podrizenych2) {
                        podrizenych2 = podrizenych[i];
                    }

                    if (data[i].Chlivek.KorekceVysky.Value + data[i].Chlivek.KorekceVyskyPodrizenych.Value > max_korekce) {
                        max_korekce = (int)(data[i].Chlivek.KorekceVysky.Value + data[i].Chlivek.KorekceVyskyPodrizenych.Value);
                    }

                    /* Ve 2. urovni "bok vedle boku" tocime radek nazpatek, kdy po poslednim prvku v radku
                         * je zalomeni - pri zobrazeni stredu (listu) - zalamuje list po prvku vedle */
                    if ((i + 1) % _chlivku_v_rade == 0) {
                        // After every _chlivku_v_rade-th box the next row starts again at start.X,
                        // low enough to clear the deepest column of the finished row. Example with
                        // box height 68, spacing 30, offset.Y 100, a largest count of 3 and no
                        // corrections: the first wrap puts Y at 5*68 + 3*30 + 100 = 530. Later
                        // wraps build on max_y, the previous row's Y.
                        matrix = start;
                        if (max_y == 0) {
                            matrix.Y = (podrizenych2 + 2) * _chlivek_vyska + podrizenych2 * _vertical_spacing + offset.Y;
                            matrix.Y = matrix.Y + max_korekce;
                        } else {
                            matrix.Y = (podrizenych2 + 1) * _chlivek_vyska + (podrizenych2 + 1) * _vertical_spacing + max_y;
                            matrix.Y = matrix.Y + max_korekce;
                        }
                        
                        podrizenych2 = 0;
                        max_korekce = 0;
                        max_y = matrix.Y;
                    } else {
                        // A box with more than two sublevels pushes the next box further right by
                        // _odsazeni per extra level, matching the indent of each deeper level;
                        // SubLevelsCount 4 adds 16 pixels.
                        int prida_na_sirku_chliveku = 0;
                        if (Convert.ToInt32(data[i].Node.Data["SubLevelsCount"]) > 2) {
                            prida_na_sirku_chliveku = (Convert.ToInt32(data[i].Node.Data["SubLevelsCount"]) - 2) * _odsazeni;
                        }
                        matrix.X = matrix.X + _chlivek_sirka + _horizontal_spacing + prida_na_sirku_chliveku;
                    }

                } else {
                    // Below level 2 the next sibling goes below this box and all its descendants:
                    // one box height plus spacing for the box, the same again for each descendant,
                    // plus its height corrections. Example: height 68, spacing 30,
                    // PodrizenychCount 2, no corrections gives 68 + 30 + 2*98 = 294.
                    matrix.Y = matrix.Y + _chlivek_vyska + _vertical_spacing + Convert.ToInt32(data[i].Node.Data["PodrizenychCount"]) * (_vertical_spacing + _chlivek_vyska);
                    int korekce_vysky_prvku = (int)data[i].Chlivek.KorekceVysky.Value + Convert.ToInt32(data[i].Chlivek.KorekceVyskyPodrizenych.Value);
                    matrix.Y = matrix.Y + korekce_vysky_prvku;
                }
                // The line is created only after this box's Left and Top are set, because
                // _kresliCaru reads them.
                _kresliCaru(uroven, parent, data[i]);
                
                // The child level gets data[i] as its parent and recomputes its offset from that
                // box.
                if (data[i].Node.Children.Count > 0) {
                    _zpracujUroven(data[i], data[i].Child, uroven + 1, offset);
                }
            }
        }

        /// <summary>
        /// Counts all descendants; 2 children with 3 children each give 2 + 3 + 3 = 8, and a leaf
        /// gives 0.
        /// </summary>
        private int _pocet_podrizenych(NVNode nvNode) {
            int suma = nvNode.Children.Count;
            for (int i = 0; i < nvNode.Children.Count; i++) {
                suma = suma + _pocet_podrizenych(nvNode.Children[i]);
            }
            return suma;
        }

        /// <summary>
        /// suma is reset to the direct child count on each pass, so the result is the direct child
        /// count plus the children of the last child only. Children having 2, 0 and 3 children give
        /// 3 + 3 = 6; no children give 0.
        /// </summary>
        private int _pocet_podrizenych(NodeChlivek node) {
            int suma = 0;
                for (int i = 0; i < node.Node.Children.Count; i++) 
                {
                    suma = node.Node.Children.Count;

                    //uroven vypoctu cary 1+2
                    NVNode test = node.Node.Children[i];
                    if (test.Children.Count > 0)
                    {
                        suma = suma + test.Children.Count;
                    }                   
                }
            return suma; 
        }

        /* metoda pro pøiøazování èar do panelu */
        private void _kresliCaru(int uroven, NodeChlivek parent, NodeChlivek nodeChlivek)
        {
            // Works out the start and end points and the exit and entry directions for the line
            // from parent to nodeChlivek, then stores a new SystemSchemaCara in _cary. At level 1
            // neither branch runs, so every point stays at (0,0) with odsaz 0, and all of the
            // line's segments have zero size.
            Point start, end;
            start = end = new Point();
            short odsaz = 0;
            SmerCary smer1 = SmerCary.Vpravo;
            SmerCary smer2 = SmerCary.Vpravo;
            // Level 2 links the horizontal centres of parent and child; the line both leaves and
            // enters vertically, with a 10-pixel gap.
            if (uroven == 2) {
                odsaz = 10;
                /* Cara z vrcholu chlíveèku */
                start.X = (int)(parent.Chlivek.Left.Value + (_chlivek_sirka / 2f));
                start.Y = (int)parent.Chlivek.Top.Value;

                end.X = (int)(nodeChlivek.Chlivek.Left.Value + (_chlivek_sirka / 2f));
                end.Y = (int)nodeChlivek.Chlivek.Top.Value;
                smer1 = smer2 = SmerCary.Nahoru;
            } else if (uroven > 2) {
                // Deeper levels start 4 pixels right of the parent's left edge and end at the
                // middle of the child's left edge, going down first and then right.
                odsaz = 4;
                smer2 = SmerCary.Vpravo;
                if (parent.Chlivek.Left == nodeChlivek.Chlivek.Left) {
                    /* Cara z leve strany rodice do stredu chlíveèku */
                    start.X = (int)(parent.Chlivek.Left.Value + odsaz);
                    start.Y = (int)(parent.Chlivek.Top.Value + (_chlivek_vyska / 2f));

                    end.X = (int)nodeChlivek.Chlivek.Left.Value;
                    end.Y = (int)(nodeChlivek.Chlivek.Top.Value + (_chlivek_vyska / 2f));
                    smer1 = SmerCary.Dolu;
                } else {
                    /* Cara z leve spodni strany rodice do stredu leve strany chlíveèku */
                    start.X = (int)(parent.Chlivek.Left.Value + odsaz);
                    // Example: parent Left 100, Top 200; child Left 108, Top 298; box height 68.
                    // start becomes (104, 268) after the shift below and end is (108, 332).
                    // SystemSchemaCara then gives pos1 = mid = (104, 332): a 64-pixel drop
                    // followed by a 4-pixel run into the child.
                    start.Y = (int)parent.Chlivek.Top.Value;

                    end.X = (int)nodeChlivek.Chlivek.Left.Value;
                    end.Y = (int)(nodeChlivek.Chlivek.Top.Value + (_chlivek_vyska / 2f));
                    smer1 = SmerCary.Dolu;
                }
            }

            // When the test passes, start moves down one box height, so the line leaves from the
            // parent's bottom edge instead of its top.
            if (start.Y != end.Y || start.X != end.Y) {
                start.Y = start.Y + _chlivek_vyska;
            }

            // The geometry is fixed here from the current box positions; afterwards only the
            // Offset_X set by _posunNaStranku moves the line.
            SystemSchemaCara cara = new SystemSchemaCara(start, end, smer1, smer2, odsaz);
            
            _cary.Add(cara);
        }

        /// <summary>
        /// Returns the position of a level's first box. Levels 1 and 2 are centred on half the page
        /// width over at most _chlivku_v_rade boxes, and deeper levels are indented under the
        /// parent. With width 320, spacing 36 and 20 per row, one level-1 box gives X = 325 -
        /// 0.5*320 = 165 and Y = 0 + 10 + 30 = 40. Three level-2 boxes give X = 325 - 1.5*320 =
        /// -155, minus (1.5*36 - 18) = 36, so -191; _posunNaStranku later moves that onto the page.
        /// </summary>
        private Point _getStartPoint(int pocetNaUrovni, int uroven, Point offset)
        {
            int _pocetNaUrovni = pocetNaUrovni;
            Point result = new Point();
            int stred = Convert.ToInt32(_stranka_sirka / 2);
            if (uroven == 1 || uroven == 2) {
                float offsetprvku = 0;
                if(pocetNaUrovni > _chlivku_v_rade){
                    pocetNaUrovni = _chlivku_v_rade;
                }

                offsetprvku = (float)pocetNaUrovni / 2;

                int bod = 0;
                /* aby byl offset pri lichem poctu */
                if (uroven == 2) {
                    // Truncation and bod only affect the last branch below, which on level 2 is
                    // reached only with more than _chlivku_v_rade boxes.
                    offsetprvku = (float)Math.Truncate(offsetprvku);
                    if (pocetNaUrovni == 1) {
                        bod = -(_horizontal_spacing / 2);
                    } else {
                        bod = 8;
                    }
                }
                // A single level-2 child sits directly under its parent's Left.
                if (_pocetNaUrovni == 1 && uroven == 2) {
                    result.X = offset.X;
                } else if (_pocetNaUrovni <= _chlivku_v_rade && uroven == 2) {
                    result.X = (int)(stred - (((float)pocetNaUrovni / 2) * _chlivek_sirka));
                } else {
                    result.X = (int)(stred - (offsetprvku * _chlivek_sirka));
                    if (bod != 0) {
                        result.X = result.X - bod;
                    }
                }
                // Centres the gaps too: for k boxes it subtracts (k/2)*spacing - spacing/2, which
                // is (k-1)/2 gaps.
                if (_pocetNaUrovni > 1 && _pocetNaUrovni <= _chlivku_v_rade) {
                    result.X = result.X - (int)((((float)pocetNaUrovni / 2) * _horizontal_spacing) - ((float)_horizontal_spacing / 2));
                } else if (pocetNaUrovni > 1) {
                    result.X = result.X - (int)((offsetprvku * _horizontal_spacing) - (_horizontal_spacing / 2));
                }
                // Level 1 sits below the header; level 2 sits _vertical_spacing below the parent's
                // bottom edge, which offset.Y already holds.
                if (uroven == 1) {
                    result.Y = offset.Y + _top_border + _stranka_vyska_hlavicky;
                } else {
                    result.Y = offset.Y + _vertical_spacing;
                }

            } else if (uroven > 2) {
                // Deeper levels start _odsazeni right of the parent's Left and _vertical_spacing
                // below its bottom edge.
                result.X = offset.X + _odsazeni;
                result.Y = offset.Y + _vertical_spacing;
            }

            return result;
        }


        /// <summary>
        /// Finds the smallest Left among all boxes, counting only negative values since the search
        /// starts at 0. If it is negative, every box moves right by 20 minus that value; e.g. -191
        /// gives 211, and the leftmost box lands at 20. Lines keep their rectangles and get the
        /// same shift through Offset_X.
        /// </summary>
        private void _posunNaStranku()
        {
            Unit min_x = new Unit(0);
            for (int i = 0; i < _chlivky.Count; i++) {
                Unit tmp = _chlivky[i].Left;
                if (tmp.Value < min_x.Value) {
                    min_x = tmp;
                }
            }

            if (min_x.Value < 0) {
                Unit posun = new Unit(Math.Abs(min_x.Value - _left_border));
                for (int i = 0; i < _chlivky.Count; i++) {
                    _chlivky[i].Left = new Unit(_chlivky[i].Left.Value + posun.Value);
                }

                for (int i = 0; i < _cary.Count; i++) {
                    _cary[i].Offset_X = (float)posun.Value;
                }
            }
        }

        /// <summary>
        /// Relies on the constructor's finished layout. It adds the header panel first, then shifts
        /// positions, then adds the boxes and finally the lines, so lines follow boxes in the
        /// control order. The outer panel itself is absolutely positioned.
        /// </summary>
        override protected void CreateChildControls()
        {
            Panel nadpis = new Panel();
            nadpis.Style.Add(HtmlTextWriterStyle.Width, _stranka_sirka.ToString() + "px");
            Label nadpis_text = new Label();
            nadpis_text.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            nadpis_text.Text = _parChlivku.Nadpis;
            nadpis.Style.Add(HtmlTextWriterStyle.Height, _stranka_vyska_hlavicky.ToString() + "px");
            nadpis.Style.Add(HtmlTextWriterStyle.Position, "absolute");
            // The header's left offset reuses the header height value, 30 pixels.
            nadpis.Style.Add(HtmlTextWriterStyle.Left, _stranka_vyska_hlavicky.ToString() + "px");
            nadpis.Style.Add(HtmlTextWriterStyle.Top, _top_border.ToString() + "px");
            nadpis.Style.Add(HtmlTextWriterStyle.Height, _stranka_vyska_hlavicky.ToString() + "px");
            nadpis.Style.Add(HtmlTextWriterStyle.VerticalAlign, "middle");
            nadpis.Style.Add(HtmlTextWriterStyle.FontSize, "15px");
            nadpis.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
            nadpis.Attributes.Add("align", "center");
            nadpis.Controls.Add(nadpis_text);
            this.Controls.Add(nadpis);

            _posunNaStranku();

            foreach (SystemSchemaChlivek chlivek in _chlivky) {
                this.Controls.Add(chlivek);
            }

            foreach (SystemSchemaCara cara in _cary) {
                this.Controls.Add(cara);
            }
            this.Style.Add(HtmlTextWriterStyle.Position, "absolute");
        }
    }
}
