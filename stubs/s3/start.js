// Stand-in S3 / Google Cloud Storage (XML API) server for the CloudStorage tests: s3rver 3.7.1 on
// 127.0.0.1, plus the requests s3rver 3.7.1 answers with NotImplemented, done here on s3rver's own
// file store (after its signature check): bucket versioning status (PUT/GET ?versioning), the
// uploads in progress (GET ?uploads), the parts of an upload (GET ?uploadId), abort (DELETE
// ?uploadId), upload part copy (PUT ?partNumber&uploadId with x-amz-copy-source) and the Google
// compose request (PUT ?compose), and AppendObject (PUT ?append).
// Usage: node start.js PORT DIRECTORY   (keys S3RVER / S3RVER; prints "listening PORT" when ready)
'use strict';

const fs = require('fs');
const path = require('path');
const { PassThrough } = require('stream');
const router = require('s3rver/lib/routes');
const S3rver = require('s3rver');
const S3Error = require('s3rver/lib/models/error');
const S3Object = require('s3rver/lib/models/object');

const port = Number(process.argv[2] || 4569);
const directory = process.argv[3] || path.join(__dirname, 'data');

function readBody(ctx) {
  return new Promise((resolve, reject) => {
    const chunks = [];
    ctx.req.on('data', c => chunks.push(c)).on('end', () => resolve(Buffer.concat(chunks).toString('utf8'))).on('error', reject);
  });
}

function uploadsDir(store, bucket) {
  return store.getResourcePath(bucket, undefined, 'uploads');
}

async function objectStream(store, bucket, key, start, end) {
  const object = await store.getObject(bucket, key, start === undefined ? undefined : { start, end });
  if (!object) throw new S3Error('NoSuchKey', 'The specified key does not exist.', { Key: key });
  return object.content || Buffer.alloc(0);
}

async function extension(ctx, next) {
  const { store } = ctx;
  const bucket = ctx.params.bucket;
  const key = ctx.params.key;
  const q = ctx.query;
  const method = ctx.method;
  const handled = (!key && ('versioning' in q || (method === 'GET' && 'uploads' in q))) ||
    (key && 'uploadId' in q && (method === 'GET' || method === 'DELETE')) ||
    (key && method === 'PUT' && 'uploadId' in q && 'x-amz-copy-source' in ctx.headers) ||
    (key && method === 'PUT' && ('compose' in q || 'append' in q));
  if (!handled) return next();
  if (!(await store.getBucket(bucket)))
    throw new S3Error('NoSuchBucket', 'The specified bucket does not exist', { BucketName: bucket });

  if (!key && 'versioning' in q) {
    const file = store.getResourcePath(bucket, undefined, 'versioning');
    if (method === 'PUT') {
      const status = /<Status>\s*([^<]*?)\s*<\/Status>/.exec(await readBody(ctx));
      if (!status || !['Enabled', 'Suspended'].includes(status[1]))
        throw new S3Error('MalformedXML', 'The XML you provided was not well-formed or did not validate against our published schema.');
      fs.writeFileSync(file, status[1]);
      ctx.body = '';
    } else {
      ctx.body = { VersioningConfiguration: fs.existsSync(file) ? { Status: fs.readFileSync(file, 'utf8') } : {} };
    }
    return;
  }
  if (!key) {
    const dir = uploadsDir(store, bucket);
    const ids = fs.existsSync(dir) ? fs.readdirSync(dir) : [];
    ctx.body = {
      ListMultipartUploadsResult: {
        Bucket: bucket,
        IsTruncated: false,
        Upload: ids.map(id => ({
          Key: fs.readFileSync(path.join(dir, id, 'key'), 'utf8'),
          UploadId: id,
          Initiated: fs.statSync(path.join(dir, id)).mtime.toISOString(),
        })),
      },
    };
    return;
  }
  const uploadDir = path.join(uploadsDir(store, bucket), String(q.uploadId));
  if (!fs.existsSync(uploadDir) && !('compose' in q) && !('append' in q))
    throw new S3Error('NoSuchUpload', 'The specified upload does not exist. The upload ID may be invalid, or the upload may have been aborted or completed.', { UploadId: q.uploadId });
  if (method === 'DELETE') {
    fs.rmSync(uploadDir, { recursive: true, force: true });
    ctx.status = 204;
    return;
  }
  if (method === 'GET') {
    const numbers = fs.readdirSync(uploadDir).filter(n => /^\d+$/.test(n)).map(Number).sort((a, b) => a - b);
    ctx.body = {
      ListPartsResult: {
        Bucket: bucket,
        Key: key,
        UploadId: q.uploadId,
        IsTruncated: false,
        Part: numbers.map(n => {
          const file = path.join(uploadDir, String(n));
          return {
            PartNumber: n,
            LastModified: fs.statSync(file).mtime.toISOString(),
            ETag: JSON.stringify(fs.readFileSync(file + '.md5', 'utf8')),
            Size: fs.statSync(file).size,
          };
        }),
      },
    };
    return;
  }
  if ('append' in q) {
    // AppendObject: the request's bytes added to the end of the object (a new object when there is none).
    const parts = [];
    const old = await store.getObject(bucket, key);
    if (old && old.content) {
      if (Buffer.isBuffer(old.content)) parts.push(old.content); else for await (const c of old.content) parts.push(c);
    }
    for await (const c of ctx.req) parts.push(c);
    const data = Buffer.concat(parts);
    const joined = new PassThrough();
    joined.end(data);
    const { md5 } = await store.putObject(new S3Object(bucket, key, joined, { ...ctx.headers, 'content-length': String(data.length) }));
    ctx.set('ETag', JSON.stringify(md5));
    ctx.body = '';
    return;
  }
  if ('compose' in q) {
    const names = [];
    const body = await readBody(ctx);
    for (const m of body.matchAll(/<Name>([^<]*)<\/Name>/g)) names.push(m[1].replace(/&lt;/g, '<').replace(/&gt;/g, '>').replace(/&quot;/g, '"').replace(/&apos;/g, "'").replace(/&amp;/g, '&'));
    if (!names.length) throw new S3Error('MalformedXML', 'The XML you provided was not well-formed or did not validate against our published schema.');
    const joined = new PassThrough();
    const sources = [];
    for (const name of names) sources.push(await objectStream(store, bucket, name));
    (async () => {
      for (const source of sources) {
        if (Buffer.isBuffer(source)) joined.write(source);
        else for await (const chunk of source) joined.write(chunk);
      }
      joined.end();
    })();
    const { md5 } = await store.putObject(new S3Object(bucket, key, joined, ctx.headers));
    ctx.set('ETag', JSON.stringify(md5));
    ctx.body = '';
    return;
  }
  // upload part copy
  const source = decodeURIComponent(String(ctx.headers['x-amz-copy-source']).split('?')[0]).replace(/^\//, '');
  const slash = source.indexOf('/');
  const range = /^bytes=(\d+)-(\d+)$/.exec(ctx.headers['x-amz-copy-source-range'] || '');
  const content = await objectStream(store, source.slice(0, slash), source.slice(slash + 1), range ? Number(range[1]) : undefined, range ? Number(range[2]) : undefined);
  const part = new PassThrough();
  if (Buffer.isBuffer(content)) part.end(content); else content.pipe(part);
  const { md5 } = await store.putPart(bucket, q.uploadId, q.partNumber, part);
  ctx.body = { CopyPartResult: { LastModified: new Date().toISOString(), ETag: JSON.stringify(md5) } };
}

// After s3rver's CORS, website, signature and header-override layers, before its routes.
router.use('/:bucket/:key*', extension);
const layer = router.stack.pop();
router.stack.splice(router.stack.findIndex(l => l.path === '/' && l.methods.includes('GET')), 0, layer);

fs.mkdirSync(directory, { recursive: true });
new S3rver({ address: '127.0.0.1', port, directory, silent: true })
  .run()
  .then(() => console.log('listening ' + port), err => { console.error(err); process.exit(1); });
