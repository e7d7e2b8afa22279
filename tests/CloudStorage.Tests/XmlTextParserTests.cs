/*
 * Tests read fixed XML texts through XmlTextParser and check path queries against them, then check
 * child lists and single path steps on node trees built by hand. The listing constants contain the
 * awkward markup the parser must get through: entities, character references, a comment holding
 * '>', a byte-order mark, single-quoted attributes holding '>', CDATA and self-closing tags.
 * Failures are checked through the ApiException code: 204 for a path that matches nothing, 201 for
 * mismatched or unclosed elements, and 203 for an unterminated comment.
 */
using CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    public class XmlTextParserTests
    {
        /// <summary>
        /// Both Contents entries sit in a default namespace, yet the queries use bare names; the
        /// second entry's key mixes a decimal and a hex character reference, and its Owner holds an
        /// empty DisplayName.
        /// </summary>
        const string S3List = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<ListBucketResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Name>bucket</Name><Prefix></Prefix>" +
            "<Contents><Key>a&amp;b &lt;1&gt;.txt</Key><ETag>&quot;9b2cf535f27731c974343645a3985328&quot;</ETag><Size>5</Size></Contents>" +
            "<!-- a comment > with a bracket -->\n  <Contents><Key>caf&#233; &#x263A;</Key><Size>0</Size>" +
            "<Owner><ID>75aa57f09aa0c8caeab4f8c24e99d10f8e7faeebf76c078efc7c6caea54ba06a</ID><DisplayName/></Owner></Contents>" +
            "<IsTruncated>false</IsTruncated></ListBucketResult>";

        /// <summary>
        /// The text starts with a byte-order mark, the m1 attribute value holds '&gt;' inside
        /// single quotes, and the second Blob's name is CDATA whose '&lt;' and '&amp;' must stay
        /// literal.
        /// </summary>
        const string AzureList = "\uFEFF<?xml version=\"1.0\" encoding=\"utf-8\"?><EnumerationResults ServiceEndpoint=\"http://127.0.0.1:10000/devstoreaccount1\" ContainerName=\"c1\">" +
            "<Blobs><Blob><Name>x/y.bin</Name><Properties><Content-Length>3</Content-Length></Properties>" +
            "<Metadata><m1 k='a > b'>v1</m1></Metadata></Blob>" +
            "<Blob><Name><![CDATA[<raw> & text]]></Name></Blob></Blobs><NextMarker /></EnumerationResults>";

        /// <summary>
        /// Each test that parses text goes through these steps in this order, and both tasks are
        /// blocked on, so every query runs only after mR's task has completed.
        /// </summary>
        static XmlTextParser Read(string xml)
        {
            var parser = new XmlTextParser(null, null);
            parser.ep().Wait();
            parser.mp(true);
            parser.mR(xml).GetAwaiter().GetResult();
            return parser;
        }

        [Fact]
        public void ReadsS3ListingWithNamespaceEntitiesAndComments()
        {
            var parser = Read(S3List);
            // Lookups checked with xx return a bool, while those done with xR are then read
            // through DC or DD, and a miss through xR raises ApiException.
            Assert.True(parser.xx("/ListBucketResult/Name"));
            parser.xR("/ListBucketResult");
            Assert.Equal(5, parser.DD()); // Name, Prefix, two Contents, IsTruncated
            parser.xR("/ListBucketResult/Contents[1]/Key");
            Assert.Equal("a&b <1>.txt", parser.DC());
            parser.xR("/ListBucketResult/Contents[1]/ETag");
            Assert.Equal("\"9b2cf535f27731c974343645a3985328\"", parser.DC());
            parser.xR("/ListBucketResult/Contents[2]/Key");
            // The é comes from a decimal reference and the ☺ from a hex one, so both forms must be
            // resolved.
            Assert.Equal("caf\u00e9 \u263A", parser.DC());
            // last() must pick the second Contents, which is the one holding Owner, and the
            // self-closing DisplayName is expected to read as an empty string.
            parser.xR("/ListBucketResult/Contents[last()]/Owner/DisplayName");
            Assert.Equal("", parser.DC());
            // Starting from DisplayName, the .. step reaches Owner, and ID is its other child.
            parser.xR("../ID"); // relative to the current element
            Assert.StartsWith("75aa57", parser.DC());
            Assert.False(parser.xx("/ListBucketResult/Contents[3]"));
            Assert.False(parser.xx("/ListBucketResult/[6]")); // five elements and a comment
            Assert.False(parser.xx("/Error/Code"));
            var e = Assert.Throws<ApiException>(() => parser.xR("/ListBucketResult/Missing"));
            // Code 204 is the one expected when a path matches no element.
            Assert.Equal(204, e.c());
        }

        [Fact]
        public void ReadsAzureListingWithAttributesCdataAndQuotedBrackets()
        {
            var parser = Read(AzureList);
            parser.xR("/EnumerationResults/Blobs");
            Assert.Equal(2, parser.DD());
            // The attribute predicate must compare the value exactly, so c1 matches and c2 does
            // not.
            Assert.True(parser.xx("/EnumerationResults[@ContainerName='c1']/Blobs"));
            Assert.False(parser.xx("/EnumerationResults[@ContainerName='c2']"));
            parser.xR("/EnumerationResults/Blobs/Blob/Metadata/m1[@k='a > b']");
            Assert.Equal("v1", parser.DC());
            // [2] selects the second Blob, whose CDATA name must come back with its brackets and
            // ampersand intact.
            parser.xR("/EnumerationResults/Blobs/Blob[2]/Name");
            Assert.Equal("<raw> & text", parser.DC());
            // Only the first Blob has Properties, so this unindexed Blob step still reaches the
            // value 3.
            parser.xR("/EnumerationResults/Blobs/Blob/Properties/Content-Length");
            Assert.Equal("3", parser.DC());
            // A second document replaces the first after ep().
            parser.ep().Wait();
            // The error body has no declaration and no namespace, and it is read with the same
            // style of path query.
            parser.mR("<Error><Code>NoSuchKey</Code><Message>The specified key does not exist.</Message></Error>").Wait();
            parser.xR("/Error/Code");
            Assert.Equal("NoSuchKey", parser.DC());
            // Prefixed names are matched with their prefix; an end tag with another prefix does not close them.
            parser = Read("<d:multistatus xmlns:d='DAV:'><d:response><d:href>/f</d:href></d:response></d:multistatus>");
            parser.xR("/d:multistatus/d:response/d:href");
            Assert.Equal("/f", parser.DC());
            Assert.Equal(201, Assert.Throws<ApiException>(() => Read("<d:a xmlns:d='DAV:'></a>")).c());
        }

        [Fact]
        public void ChildListsKeepTheirKindAndPathStepsPassTextNodes()
        {
            var document = new DocumentNode();
            document.AppendChild(new TextNode(document, "text", 1, 0));
            document.AppendChild(new DocumentNode(document, new QualifiedName("a"), null, null, 1, 4));
            // GetElements counts only the element child, while GetChildren(false) also counts the
            // text node, giving 1 and 2.
            Assert.Equal((1, 2), (document.GetElements().Count, document.GetChildren(false).Count));

            // The same tree in the XmlTreeNode kind: a text node, then element a.
            var tree = new XmlTreeNode();
            tree.AppendChild(new TextNode2(tree, "text", 1, 0));
            var a = new XmlTreeNode(tree, new XmlQualifiedName { LocalName = "a" }, null, null, 1, 4);
            tree.AppendChild(a);
            // Each step string is tokenized on '/' and applied to the root, with the same three
            // flags in every call.
            XmlTreeNode Step(string step)
            {
                var path = new LineReader();
                path.Tokenize(step, "/");
                return tree.SelectStep(path, false, false, true);
            }
            Assert.Same(a, Step("a"));
            Assert.Null(Step("[2]")); // one element among two children
            Assert.Equal((1, 2), (tree.GetChildren().Count, tree.GetChildList(false).Count));
            // Inserting b after a must add it to the root's child list, which raises the count
            // that includes the text node from 2 to 3.
            a.InsertAfter(new XmlTreeNode(tree, new XmlQualifiedName { LocalName = "b" }, null, null, 1, 8));
            Assert.Equal(3, tree.GetChildList(false).Count);
        }

        [Fact]
        public void UnbalancedOrUnterminatedMarkupIsAnError()
        {
            // Closing a before the inner b gives 201, and so does ending the text while a is still
            // open; a comment with no closing marker gives 203.
            Assert.Equal(201, Assert.Throws<ApiException>(() => Read("<a><b></a></b>")).c());
            Assert.Equal(201, Assert.Throws<ApiException>(() => Read("<a><b></b>")).c());
            Assert.Equal(203, Assert.Throws<ApiException>(() => Read("<a><!-- open</a>")).c());
        }
    }
}
